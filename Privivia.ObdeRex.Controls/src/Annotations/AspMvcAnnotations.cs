/*
 * Declares attribute types that have no runtime behaviour: they only mark assemblies, methods,
 * parameters, properties and fields with ASP.NET MVC, HTML and Razor meanings that code-analysis
 * tools can read from metadata. Nothing in these classes acts on the marks. Each constructor
 * either drops its argument or stores it in a property with a private setter. The AttributeUsage
 * targets and AllowMultiple settings decide where each mark may be placed and how often. Warning
 * 1591 is turned off so that public members without XML documentation raise no compiler warnings,
 * and the naming inspection is suppressed for the file.
 */
using System;

#pragma warning disable 1591

// ReSharper disable InconsistentNaming

namespace Privivia.ObdeRex.Controls.Annotations
{
    /// <summary>
    ///   ASP.NET MVC attribute. If applied to a parameter, indicates that the parameter
    ///   is an MVC area. Use this attribute for custom wrappers similar to
    ///   <c>System.Web.Mvc.Html.ChildActionExtensions.RenderAction(HtmlHelper, String, String)</c>
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcAreaMasterLocationFormatAttribute : Attribute
    {
        /// <summary>
        /// The format string is not kept in any field; it survives only as the constructor argument
        /// recorded in the assembly's attribute metadata, which is where a reader of the attribute
        /// finds it. AllowMultiple lets one assembly list several formats.
        /// </summary>
        public AspMvcAreaMasterLocationFormatAttribute(string format) { }
    }

    /// <summary>
    ///   ASP.NET MVC attribute. If applied to a parameter, indicates that the parameter
    ///   is  an MVC area view location format. Use this attribute for custom wrappers
    ///   similar to <c>System.Web.Mvc.Controller.View(String, String)</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcAreaPartialViewLocationFormatAttribute : Attribute
    {
        /// <summary>
        /// Because the target is AttributeTargets.Assembly, this is written only at assembly level,
        /// as an [assembly: ...] attribute, and may be repeated there. The argument is dropped once
        /// the instance is built.
        /// </summary>
        public AspMvcAreaPartialViewLocationFormatAttribute(string format) { }
    }

    /// <summary>
    ///   ASP.NET MVC attribute. If applied to a parameter, indicates that the parameter
    ///   is  an MVC area view location format. Use this attribute for custom wrappers
    ///   similar to <c>System.Web.Mvc.Controller.View(String, String)</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcAreaViewLocationFormatAttribute : Attribute
    {
        /// <summary>
        /// This has the same shape as the two above: an assembly-level mark whose format is read
        /// back from metadata rather than from the instance, because the instance keeps nothing.
        /// </summary>
        public AspMvcAreaViewLocationFormatAttribute(string format) { }
    }

    /// <summary>
    ///   ASP.NET MVC attribute. If applied to a parameter, indicates that the parameter
    ///   is an MVC master location format. Use this attribute for custom wrappers
    ///   similar to <c>System.Web.Mvc.Controller.View(String, String)</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcMasterLocationFormatAttribute : Attribute
    {
        /// <summary>
        /// This is a repeatable assembly-level mark; constructing it has no side effects and keeps
        /// no state.
        /// </summary>
        public AspMvcMasterLocationFormatAttribute(string format) { }
    }

    /// <summary>
    ///   ASP.NET MVC attribute. If applied to a parameter, indicates that the parameter
    ///   is  an MVC partial view location format. Use this attribute for custom wrappers
    ///   similar to <c>System.Web.Mvc.Controller.View(String, String)</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcPartialViewLocationFormatAttribute : Attribute
    {
        /// <summary>
        /// The format argument is ignored here as well. Two uses with different formats on one
        /// assembly are both kept, since AllowMultiple is true.
        /// </summary>
        public AspMvcPartialViewLocationFormatAttribute(string format) { }
    }

    /// <summary>
    ///   ASP.NET MVC attribute. If applied to a parameter, indicates that the parameter
    ///   is  an MVC view location format. Use this attribute for custom wrappers
    ///   similar to <c>System.Web.Mvc.Controller.View(String, String)</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcViewLocationFormatAttribute : Attribute
    {
        /// <summary>
        /// As with the other format marks, only the constructor argument in metadata carries
        /// information; an instance obtained by reflection exposes nothing about it.
        /// </summary>
        public AspMvcViewLocationFormatAttribute(string format) { }
    }

    /// <summary>
    ///   ASP.NET MVC attribute. When applied to a parameter of an attribute,
    ///   indicates that this parameter is an MVC action name.
    /// </summary>
    /// <example><code>
    /// [ActionName("Foo")]
    /// public ActionResult Login(string returnUrl) {
    ///   ViewBag.ReturnUrl = Url.Action("Foo"); // OK
    ///   return RedirectToAction("Bar"); // Error: Cannot resolve action
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcActionAttribute : Attribute
    {
        /// <summary>
        /// Used bare on a method or parameter, the mark names no property, and AnonymousProperty
        /// keeps its default of null.
        /// </summary>
        public AspMvcActionAttribute() { }
        /// <summary>
        /// Records the given name in AnonymousProperty; this is the only path that sets it.
        /// </summary>
        public AspMvcActionAttribute([NotNull] string anonymousProperty) { AnonymousProperty = anonymousProperty; }
        /// <summary>
        /// The private setter fixes the value at construction, so a reflection reader sees either
        /// the constructor argument or null.
        /// </summary>
        [NotNull] public string AnonymousProperty { get; private set; }
    }

    /// <summary>
    ///   ASP.NET MVC attribute. Indicates that a parameter is an MVC area.
    ///   Use this attribute for custom wrappers similar to
    ///   <c>System.Web.Mvc.Html.ChildActionExtensions.RenderAction(HtmlHelper, String, String)</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcAreaAttribute : PathReferenceAttribute {
        /// <summary>
        /// The parameterless form leaves AnonymousProperty null. The class derives from
        /// PathReferenceAttribute, so it also carries whatever that base type declares.
        /// </summary>
        public AspMvcAreaAttribute() { }
        /// <summary>
        /// Stores the argument exactly as given, without checking it.
        /// </summary>
        public AspMvcAreaAttribute([NotNull] string anonymousProperty) { AnonymousProperty = anonymousProperty; }
        /// <summary>
        /// This is read-only from outside and is set once, by the one-argument constructor.
        /// </summary>
        [NotNull] public string AnonymousProperty { get; private set; }
    }

    /// <summary>
    ///   ASP.NET MVC attribute. If applied to a parameter, indicates that the parameter
    ///   is an MVC controller. If applied to a method, the MVC controller name is calculated
    ///   implicitly from the context. Use this attribute for custom wrappers similar to
    ///   <c>System.Web.Mvc.Html.ChildActionExtensions.RenderAction(HtmlHelper, String, String, Object)</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcControllerAttribute : Attribute {
        /// <summary>
        /// Applied without an argument, the mark only flags the method or parameter, and
        /// AnonymousProperty stays null.
        /// </summary>
        public AspMvcControllerAttribute() { }
        /// <summary>
        /// Keeps the supplied name so that it can be read later by reflection.
        /// </summary>
        public AspMvcControllerAttribute([NotNull] string anonymousProperty) { AnonymousProperty = anonymousProperty; }
        [NotNull] public string AnonymousProperty { get; private set; }
    }

    /// <summary>
    ///   ASP.NET MVC attribute. When applied to a parameter of an attribute,
    ///   indicates that this parameter is an MVC master.
    ///   Use this attribute for custom wrappers similar to
    ///   <c>System.Web.Mvc.Controller.View(String, String)</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcMasterAttribute : Attribute { }

    /// <summary>
    ///   ASP.NET MVC attribute. Indicates that a parameter is an MVC model type.
    ///   Use this attribute for custom wrappers similar to
    ///   <c>System.Web.Mvc.Controller.View(String, Object)</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcModelTypeAttribute : Attribute { }

    /// <summary>
    ///   ASP.NET MVC attribute. If applied to a parameter, indicates that the parameter
    ///   is an MVC partial view. If applied to a method, the MVC partial view name is calculated implicitly
    ///   from the context. Use this attribute for custom wrappers similar to
    ///   <c>System.Web.Mvc.Html.RenderPartialExtensions.RenderPartial(HtmlHelper, String)</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcPartialViewAttribute : PathReferenceAttribute { }

    /// <summary>
    ///   ASP.NET MVC attribute. Allows disabling all inspections
    ///   for MVC views within a class or a method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class AspMvcSupressViewErrorAttribute : Attribute { }

    /// <summary>
    ///   ASP.NET MVC attribute. Indicates that a parameter is an MVC display template.
    ///   Use this attribute for custom wrappers similar to
    ///   <c>System.ComponentModel.DataAnnotations.UIHintAttribute(System.String)</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcDisplayTemplateAttribute : Attribute { }

    /// <summary>
    ///   ASP.NET MVC attribute. Indicates that a parameter is an MVC editor template.
    ///   Use this attribute for custom wrappers similar to
    /// <c>System.ComponentModel.DataAnnotations.UIHintAttribute(System.String)</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcEditorTemplateAttribute : Attribute { }

    /// <summary>
    ///   ASP.NET MVC attribute. Indicates that a parameter is an MVC template.
    ///   Use this attribute for custom wrappers similar to
    ///   <c>System.ComponentModel.DataAnnotations.UIHintAttribute(System.String)</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcTemplateAttribute : Attribute { }

    /// <summary>
    ///   ASP.NET MVC attribute. If applied to a parameter, indicates that the parameter
    ///   is an MVC view. If applied to a method, the MVC view name is calculated implicitly
    ///   from the context. Use this attribute for custom wrappers similar to
    ///   <c>System.Web.Mvc.Controller.View(Object)</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcViewAttribute : PathReferenceAttribute { }

    /// <summary>
    ///   ASP.NET MVC attribute. When applied to a parameter of an attribute,
    ///   indicates that this parameter is an MVC action name.
    /// </summary>
    /// <example><code>
    /// [ActionName("Foo")]
    /// public ActionResult Login(string returnUrl) {
    ///   ViewBag.ReturnUrl = Url.Action("Foo"); // OK
    ///   return RedirectToAction("Bar"); // Error: Cannot resolve action
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public sealed class AspMvcActionSelectorAttribute : Attribute { }

    /// <summary>
    ///   Html attribute. Indicates that a member or parameter holds HTML element attributes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public sealed class HtmlElementAttributesAttribute : Attribute
    {
        /// <summary>
        /// Used without a name, this mark leaves Name null.
        /// </summary>
        public HtmlElementAttributesAttribute() { }
        /// <summary>
        /// Keeps the given attribute name. Inherited = true lets the mark carry over to derived
        /// classes and overriding members.
        /// </summary>
        public HtmlElementAttributesAttribute([NotNull] string name) { Name = name; }
        [NotNull] public string Name { get; private set; }
    }

    /// <summary>
    ///   Html attribute. Indicates that a member or parameter holds the value of the named HTML attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public sealed class HtmlAttributeValueAttribute : Attribute
    {
        /// <summary>
        /// Unlike HtmlElementAttributesAttribute, this type has no parameterless form, so every use
        /// must name the HTML attribute.
        /// </summary>
        public HtmlAttributeValueAttribute([NotNull] string name) { Name = name; }
        /// <summary>
        /// This is set only by the constructor above, so it always holds the argument given with
        /// the mark.
        /// </summary>
        [NotNull] public string Name { get; private set; }
    }

    /// <summary>
    /// Razor attribute. Indicates that a parameter or a method is a Razor section.
    /// Use this attribute for custom wrappers similar to
    /// <c>System.Web.WebPages.WebPageBase.RenderSection(String)</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Method, Inherited = true)]
    public sealed class RazorSectionAttribute : Attribute { }
}
