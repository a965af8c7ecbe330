/*
 * Template categories, compared with a template condition's id.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum TemplateCategory
    {
        WalkInRehabilitation,
        WalkInRehabilitationTraining,
        ArmRehabilitationTraining,
        CompleteMusclePerformance,
        Sprint,
        SprintAndStrength
    }
}
