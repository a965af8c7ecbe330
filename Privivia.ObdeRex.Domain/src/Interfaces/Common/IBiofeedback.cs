/*
 * Contract for a biofeedback setting tied to one person and a template id: a chosen variable with
 * its value, percent, target, external load, last-used time and max selection, plus Reset.
 */
using Privivia.ObdeRex.Domain.Entities.Common;

namespace Privivia.ObdeRex.Domain.Interfaces.Common
{
    using System;
    using Privivia.ObdeRex.Domain.Interfaces.Person;

    public interface IBiofeedback
    {
        int BiofeedbackId { get; set; }
        IPerson Person { get; set; }
        int TemplateId { get; set; }
        Variable FeedbackVar { get; set; }
        float FeedbackValue { get; set; }
        int FeedbackPercent { get; set; }
        /// <summary>
        /// FeedbackTarget, VariableText and VariableUnit have only getters, so callers cannot set
        /// them through this interface and must take them from the implementation.
        /// </summary>
        float FeedbackTarget { get; }
        string VariableText { get; }
        string VariableUnit { get; }
        float ExternalLoad { get; set; }
        DateTime LastUsed { get; set; }
        bool SelectMax { get; set; }

        void Reset();
    }
}
