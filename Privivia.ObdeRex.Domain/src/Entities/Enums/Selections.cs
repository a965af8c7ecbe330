/*
 * Names what a selection refers to: a template, protocol or person, or a created or updated item.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums;

public enum Selections
{
    Template, Protocol, Person,  Created, Updated,
    Tests,
    New,
    Copy,
    All,
}
