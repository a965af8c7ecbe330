/*
 * Lets the maps' associations name interfaces (IPerson, ITemplate, ...): each one is pointed at the
 * mapped entity class of the same name without the I (Person, Template, ...), so NHibernate knows
 * which class an association refers to.
 */
using System;
using System.Linq;
using FluentNHibernate.Conventions;
using FluentNHibernate.Conventions.Inspections;
using FluentNHibernate.Conventions.Instances;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Services.Tools
{
    public class InterfaceAssociationConvention : IReferenceConvention, IHasManyConvention, IHasManyToManyConvention, IHasOneConvention
    {
        /// <summary>
        /// Every type in this assembly whose direct base class is ClassMap&lt;T&gt; adds its T, so
        /// only entities mapped here with a ClassMap can stand behind an interface.
        /// </summary>
        private static readonly Type[] Entities = typeof(InterfaceAssociationConvention).Assembly.GetTypes()
            .Where(t => t.BaseType is { IsGenericType: true } && t.BaseType.GetGenericTypeDefinition() == typeof(ClassMap<>))
            .Select(t => t.BaseType!.GetGenericArguments()[0]).ToArray();

        private static Type Concrete(Type type) =>
            type.IsInterface ? Entities.Single(e => e.Name == type.Name.Substring(1) && type.IsAssignableFrom(e)) : null;

        /// <summary>
        /// Many-to-one references take the referenced type from Class, while the collection
        /// conventions below take the element type from ChildType.
        /// </summary>
        public void Apply(IManyToOneInstance instance)
        {
            var type = Concrete(instance.Class.GetUnderlyingSystemType());
            if (type != null) instance.OverrideInferredClass(type);
        }

        public void Apply(IOneToManyCollectionInstance instance)
        {
            var type = Concrete(instance.ChildType);
            if (type != null) instance.Relationship.CustomClass(type);
        }

        public void Apply(IManyToManyCollectionInstance instance)
        {
            var type = Concrete(instance.ChildType);
            if (type != null) instance.Relationship.CustomClass(type);
        }

        public void Apply(IOneToOneInstance instance)
        {
            // The one-to-one instance is read through its inspector interface to reach the
            // declared class.
            var type = Concrete(((IOneToOneInspector)instance).Class.GetUnderlyingSystemType());
            if (type != null) instance.OverrideInferredClass(type);
        }
    }
}
