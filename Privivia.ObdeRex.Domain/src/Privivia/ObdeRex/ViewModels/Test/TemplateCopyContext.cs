/*
 * Holds the options for one template copy as a single object. The four switches start true, while
 * Session and SystemCopy stay null and false until the caller assigns them.
 */
namespace Privivia.ObdeRex.ViewModels.Test {
  using NHibernate;

  using Privivia.ObdeRex.Domain.Entities.TestResults;
  using Privivia.ObdeRex.Domain.Entities.Tests;
  using Privivia.ObdeRex.Domain.Interfaces.Person;
  using Privivia.ObdeRex.Domain.Interfaces.Tests;
  using Privivia.ObdeRex.Domain.Services;
  using Privivia.ObdeRex.Domain.Services.Tools;

  public class TemplateCopyContext {
    public bool GroupsIncluded {
      get;
      set;
    } = true;

    public bool AddCopyToName {
      get;
      set;
    } = true;

    public bool CheckNameUniqueness {
      get;
      set;
    } = true;

    public bool SaveIt {
      get;
      set;
    } = true;

    public TemplateCopyContext() { }

    /// <summary>
    /// No session is opened here, so the caller supplies it.
    /// </summary>
    public ISession Session {
      get;
      set;
    }

    public bool SystemCopy {
      get;
      set;
    }
  }
}
