/*
 * Bundles the tests that make up one PDF report with its QuestPDF document and rendered bytes,
 * under an Id that is generated when none is given.
 */
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using QuestPDF.Fluent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privivia.ObdeRex.ViewModels.TestReport;
public class DocumentAssets : IDisposable
{
    public Guid Id { get; }
    public Document Document { get; set; }
    public byte[] PdfBytes { get; set; }

    public bool IsForceVelocity
    {
        get
        {
            return Tests.Any(t => t.IsForceVelocity);
        }
    }
    /// <summary>
    /// True only while the test list is empty, so a DocumentAssets with no tests counts as a cover.
    /// </summary>
    public bool IsForceVelocityCover
    {
        get
        {
            return !Tests.Any();
        }
    }

    public List<ITestBase> Tests { get; set; } = new List<ITestBase>();

    public DocumentAssets(Guid id = default)
    {
        // Guid.Empty and default(Guid) are the same value, so calling the constructor without an
        // id always yields a fresh Guid.
        if (id == Guid.Empty || id.IsDefault())
        {
            Id = Guid.NewGuid();
        }
        else
        {
            Id = id;
        }
    }

    /// <summary>
    /// Clears only the test list; Document and PdfBytes are left as they are.
    /// </summary>
    public void Dispose()
    {
        Tests.Clear();
    }



}
