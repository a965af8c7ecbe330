/*
 * Keeps a named collection of templates that can be shown or hidden, and raises change
 * notifications so bound views refresh. The display name is recomputed through the translation
 * service, and a listener on the localization engine re-announces it whenever the culture changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Properties;
using Privivia.ObdeRex.Domain.Services.Tools;
using WPFLocalizeExtension.Engine;

namespace Privivia.ObdeRex.Domain.Entities.Template
{
  [Serializable]
  public class TemplateGroup : ITemplateGroup, INotifyPropertyChanged
  {
    private bool _visible;
    private string _name;

    /// <summary>
    /// Handlers are excluded from serialization so subscribers are not serialized along with the
    /// group.
    /// </summary>
    [field: NonSerialized]
    public virtual event PropertyChangedEventHandler PropertyChanged;

    public virtual int TemplateGroupId { get; protected set; }

    public virtual string Name
    {
      get => _name;
      set
      {
        _name = value;
        NotifyOnPropertyChanged();
      }
    }
    public virtual string NameTranslated
    {
      get
      {
        // The stored name "Pre Installed" is looked up under the key "PreInstalled", and any other
        // name is its own key. The name is returned untranslated unless CanTranslateName is true.
        string str = _name == "Pre Installed" ? "PreInstalled" : _name;
        return !CanTranslateName ? str : Translation.TranslateString(str);
      }
    }

    public virtual string Description { get; set; }
    public virtual bool System { get; set; }

    public virtual IList<ITemplate> Templates { get; set; }

    public virtual bool Visible
    {
      get => _visible;
      set
      {
        _visible = value;
        NotifyOnPropertyChanged();
      }
    }

    public virtual Guid SequenceNumber { get; set; }

    public virtual bool CanTranslateName { get; set; }

    public TemplateGroup()
    {
      // A new group starts visible and gets a fresh random SequenceNumber.
      Visible = true;
      SequenceNumber = Guid.NewGuid();
      LocalizeDictionary.Instance.AddWeakPropertyChanged(this, (group, args) =>
      {
        // NameTranslated has no setter, so re-raising it on a Culture change is what makes
        // bindings read it again; other engine property changes are ignored.
        if (args.PropertyName != "Culture")
          return;
        group.NotifyOnPropertyChanged("NameTranslated");
      });
    }

    [NotifyPropertyChangedInvocator]
    protected virtual void NotifyOnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      // CallerMemberName supplies the calling property's name, for example "Visible" from its
      // setter.
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
