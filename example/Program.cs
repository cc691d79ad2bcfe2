// Does the BepInEx preloader's part: usage: example <managed-folder> <output-folder>
using System.IO;
using InventoryChangedCompat;
using Mono.Cecil;

Directory.CreateDirectory(args[1]);
foreach (var name in Patcher.TargetDLLs)
{
    using var assembly = AssemblyDefinition.ReadAssembly(Path.Combine(args[0], name));
    Patcher.Patch(assembly);
    assembly.Write(Path.Combine(args[1], name));
}
