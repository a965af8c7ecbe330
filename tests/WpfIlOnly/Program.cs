// Build helper of the tests: WPF's managed assemblies from its Windows runtime pack are ReadyToRun
// images for Windows, which .NET on Linux refuses to load. Rewritten as plain IL (they keep all
// their IL), their types load, so the domain's entities, whose members name WPF types, can be
// reflected over by NHibernate; nothing of WPF runs.
// Usage: WpfIlOnly <runtime pack lib folder> <output folder> <assembly name>...
using System.IO;
using Mono.Cecil;

var resolver = new DefaultAssemblyResolver();
resolver.AddSearchDirectory(args[0]);
foreach (var name in args[2..])
{
    var bytes = File.ReadAllBytes(Path.Combine(args[0], name + ".dll"));
    using var module = ModuleDefinition.ReadModule(new MemoryStream(bytes), new ReaderParameters { AssemblyResolver = resolver });
    module.Attributes = ModuleAttributes.ILOnly;
    module.Architecture = TargetArchitecture.I386;
    module.Write(Path.Combine(args[1], name + ".dll"));
}
