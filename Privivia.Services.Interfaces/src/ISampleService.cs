/*
 * Declares import and lookup operations for each kind of measured sample. Each Import overload
 * takes a list of one test type or of its step records and returns a string. The Get methods
 * taking a Guid fetch one record, and the parameterless plural Get methods return every record of
 * one type as an IList.
 */
using System;
using System.Collections.Generic;
using Privivia.Services.Interfaces.Models.Samples;

namespace Privivia.Services.Interfaces
{
    public interface ISampleService
    {
        /// <summary>
        /// The overload is chosen at compile time from the list's element type; because
        /// IList&lt;T&gt; is invariant, the list must be typed with the exact sample class, so a
        /// List&lt;DropJump&gt; binds to Import(IList&lt;DropJump&gt;), while a list of another
        /// element type matches none.
        /// </summary>
        string Import(IList<SquatCounterMovementJump> jumps);
        string Import(IList<DropJump> jumps);
        string Import(IList<LoadJump> jumps);
        string Import(IList<ReboundHoppingJump> jumps);
        string Import(IList<ConEccConStrength> jumps);
        string Import(IList<GaitPhase> jumps);
        string Import(IList<EnduranceStrength> jumps);
        string Import(IList<IsometricStrength> jumps);
        string Import(IList<PosturalSway> jumps);
        string Import(IList<RunningAnalysis> jumps);
        string Import(IList<DynamicStrength> dynamicStrengths);
        string Import(IList<Speed> jumps);
        string Import(IList<Flexibility> jumps);

        /// <summary>
        /// Step-type imports, declared apart from the test-level imports above, follow the same
        /// one-overload-per-element-type rule.
        /// </summary>
        string Import(IList<SpeedStep> jumps);
        string Import(IList<RunningAnalysisStep> jumps);
        string Import(IList<EnduranceStrengthStep> jumps);
        string Import(IList<DynamicStrengthStep> jumps);
        string Import(IList<ReboundHoppingJumpStep> jumps);
        
        SquatCounterMovementJump GetSquatCounterMovementJump(Guid id);
        DropJump GetDropJump(Guid id);
        LoadJump GetLoadJump(Guid id);
        ReboundHoppingJump GetReboundHoppingJump(Guid id);
        ConEccConStrength GetConEccConStrength(Guid id);
        EnduranceStrength GetEnduranceStrength(Guid id);
        GaitPhase GetGaitPhase(Guid id);
        IsometricStrength GetIsometricStrength(Guid id);
        PosturalSway GetPosturalSway(Guid id);
        Speed GetSpeed(Guid id);
        RunningAnalysis GetRunningAnalysis(Guid id);
        SpeedStep GetSpeedStep(Guid id);
        RunningAnalysisStep GetRunningAnalysisStep(Guid id);
        /// <summary>
        /// The Repetition-named lookups here, and their list forms below, return the
        /// EnduranceStrengthStep and DynamicStrengthStep types.
        /// </summary>
        EnduranceStrengthStep GetEnduranceRepetition(Guid id);
        DynamicStrengthStep GetDynamicRepetition(Guid id);
        DynamicStrength GetDynamicStrength(Guid id);
        Flexibility GetFlexibility(Guid id);

        /// <summary>
        /// These return whole collections with no paging, unlike the PageableList methods of the
        /// other services.
        /// </summary>
        IList<SquatCounterMovementJump> GetSquatCounterMovementJumps();
        IList<DropJump> GetDropJumps();
        IList<LoadJump> GetLoadJumps();
        IList<ReboundHoppingJump> GetReboundHoppingJumps();
        IList<ConEccConStrength> GetConEccConStrengths();
        IList<EnduranceStrength> GetEnduranceStrengths();
        IList<GaitPhase> GetGaitPhases();
        IList<IsometricStrength> GetIsometricStrengths();
        IList<PosturalSway> GetPosturalSways();
        IList<Speed> GetSpeeds();
        IList<RunningAnalysis> GetRunningAnalysises();
        IList<SpeedStep> GetSpeedSteps();
        IList<RunningAnalysisStep> GetRunningAnalysisSteps();
        IList<EnduranceStrengthStep> GetEnduranceRepetitions();
        IList<DynamicStrength> GetDynamicStrengths();
        IList<DynamicStrengthStep> GetDynamicRepetitions();
        IList<Flexibility> GetFlexibilities();
    }
}
