/*
 * Tells FluentNHibernate automapping to skip every property carrying the given attribute type, for
 * example NoEntity.
 */
using System;

using FluentNHibernate.Automapping;

namespace Privivia.ObdeRex.Domain.Services.Tools;

public static class FluentIgnore
{
  public static IPropertyIgnorer SkipProperty(this IPropertyIgnorer p, Type propertyType)
  {
    return p.IgnoreProperties(x => x.MemberInfo.GetCustomAttributes(propertyType, false).Length > 0);
  }
}
