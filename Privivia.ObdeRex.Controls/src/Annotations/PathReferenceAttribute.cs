using System;

namespace Privivia.ObdeRex.Controls.Annotations
{
    /// <summary>
    ///   Indicates that a parameter is a path to a file or a folder within a web project; the
    ///   base of the ASP.NET MVC path attributes beside it. Like them it only marks metadata.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class PathReferenceAttribute : Attribute
    {
        public PathReferenceAttribute() { }

        public PathReferenceAttribute([PathReference] string basePath)
        {
            BasePath = basePath;
        }

        public string BasePath { get; private set; }
    }
}
