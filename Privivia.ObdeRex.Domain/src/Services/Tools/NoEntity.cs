/*
 * Data-free marker attribute; lacking AttributeUsage, it fits any target.
 */
using System;

namespace Privivia.ObdeRex.Domain.Services.Tools;

public class NoEntity : Attribute
{
  public NoEntity() { }
}
