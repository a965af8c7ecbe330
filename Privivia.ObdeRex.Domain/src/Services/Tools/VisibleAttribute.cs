/*
 * Lets enum members carry a visibility marker, and reads it and their Description through
 * reflection on the member's field.
 */
using System;

namespace Privivia.ObdeRex.Domain.Services.Tools;

[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
public class VisibleAttribute : Attribute
{
  public bool Visible { get; protected set; }

  public VisibleAttribute(bool visible)
  { 
    Visible = visible;
  }
}

public static class AttributeExtensions
{
  /// <summary>
  /// Returns the first DescriptionAttribute text, or the member name if there is none; value must
  /// match a named member, since GetField otherwise returns null and the next call throws.
  /// </summary>
  public static string GetDescription(this Enum value )
  {
    var fi = value.GetType().GetField( value.ToString() );
    var attributes = fi.GetCustomAttributes( typeof( System.ComponentModel.DescriptionAttribute ), false ) as System.ComponentModel.DescriptionAttribute[];

    if( attributes != null && attributes.Length > 0 )
      return attributes[ 0 ].Description;
    else
      return value.ToString();
  }

  /// <summary>
  /// Returns the member's VisibleAttribute setting, or fallback (true unless given) when the member
  /// has none.
  /// </summary>
  public static bool GetVisible(this Enum value, bool fallback = true)
  {
    var fi = value.GetType().GetField( value.ToString() );
    var attributes = fi.GetCustomAttributes( typeof( VisibleAttribute ), false ) as VisibleAttribute[];

    if( attributes != null && attributes.Length > 0 )
      return attributes[ 0 ].Visible;
    else
      return fallback;
  }
}
