/*
 * Ties a protocol step to a template, so the interface can pick the screen to load from the
 * view-model name of that template's test type.
 */
using System;
using Privivia.ObdeRex.Domain.Entities.Protocol;
using Privivia.ObdeRex.Domain.Interfaces.Template;

namespace Privivia.ObdeRex.Domain.Entities.Template
{
  /// <summary>
  /// Describes the protocol from the protocol model.
  /// Is then used for the dynamic loading and building of the XAML file.
  /// </summary>
  [Serializable]
  public sealed class TemplateProtocolStep : ProtocolStep
  {

    public override int ProtocolStepId { get; set; }

    public ITemplate Template { get; set; }
    public bool DynamicLoad { get; set; }

    public float StepSize { get; set; }
    /// <summary>
    /// This reads through Template and TestType without checks, so it throws if either is null.
    /// </summary>
    public override string ViewModelName => Template.TestType.ViewModelName;

    public TemplateProtocolStep(ProtocolStepType protocolStepType) : base(protocolStepType)
    {

    }
    internal TemplateProtocolStep()
    {

    }

    /// <summary>
    /// This step type needs no setup, so the override is empty.
    /// </summary>
    public override void Initialize()
    {

    }
  }
}
