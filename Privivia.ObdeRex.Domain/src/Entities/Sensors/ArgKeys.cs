/*
 * Keys of the test values a test hands to a sensor's ExtendCollection (TestBase fills them under
 * these names).
 */
namespace Privivia.ObdeRex.Domain.Entities.Sensors
{
    public static class ArgKeys
    {
        public const string weight = "weight";
        public const string height = "height";
        public const string condition = "condition";
        public const string triggerStart = "triggerStart";
        public const string pullingForce = "load";
        public const string startThreshold = "startThreshold";
        public const string personVelOn20m = "personVelOn20m";
        public const string singleCodCycle = "singleCodCycle";
    }
}
