/*
 * Holds one numbered row of jump data: a time plus both-leg, left and right values. Each value is
 * nullable, so a row may lack any of them.
 */
namespace Privivia.ObdeRex.Reports.ReportTemplates.ReportObjects
{
    public class JumpTestDataContainer
    {
        public int Number { get; set; }
        public float Time { get; set; }
        public float? BothData { get; set; }
        public float? LeftData { get; set; }
        public float? RightData { get; set; }

        public JumpTestDataContainer()
        {
        }
    }
}
