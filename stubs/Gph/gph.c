/* Stand-in for the gait-phase detectors Gph_Left.dll and Gph_Right.dll (one library per foot, built from this file):
   initialize starts a foot on the ground (FlatFoot), and get_phase takes one sample of the foot's IMU (acceleration
   x, y, z, then angular rate in rad/s about x, y, z) and returns its phase, 0 FlatFoot, 1 PreSwing, 2 Swing,
   3 LoadResponse. The rule follows the rate about y, the axis across the foot, positive when the toes rise: the
   heel lifting (toes going down) starts PreSwing, the foot turning forward after toe-off starts Swing, the foot
   turning down again at heel strike starts LoadResponse, and a foot whose rates have all settled is flat again.
   The accelerations are not read. */
#include <math.h>

#define FLAT_FOOT 0
#define PRE_SWING 1
#define SWING 2
#define LOAD_RESPONSE 3

/* rad/s: a turn faster than MOVING starts the next phase; below STILL on every axis the foot is at rest */
#define MOVING 1.0
#define STILL 0.5

static int phase;

void initialize(void)
{
    phase = FLAT_FOOT;
}

int get_phase(double x, double y, double z, double xRad, double yRad, double zRad)
{
    switch (phase)
    {
    case FLAT_FOOT:
        if (yRad < -MOVING)
            phase = PRE_SWING;
        break;
    case PRE_SWING:
        if (yRad > MOVING)
            phase = SWING;
        break;
    case SWING:
        if (yRad < -MOVING)
            phase = LOAD_RESPONSE;
        break;
    case LOAD_RESPONSE:
        if (fabs(xRad) < STILL && fabs(yRad) < STILL && fabs(zRad) < STILL)
            phase = FLAT_FOOT;
        break;
    }
    return phase;
}
