/*
 * Tests Patcher.Patch against the Inventory stub read from the test output folder. They check that
 * the added parameterless Changed calls Changed(false, false), that patching twice adds it once,
 * and that an assembly lacking a global Inventory with Changed(bool, bool) gets nothing added.
 */
using System;
using System.IO;
using InventoryChangedCompat;
using Mono.Cecil;
using Xunit;

public class PatcherTests
{
    private static AssemblyDefinition ReadGame() =>
        AssemblyDefinition.ReadAssembly(Path.Combine(AppContext.BaseDirectory, "assembly_valheim.dll"));

    [Fact]
    public void PatchedChangedForwardsFalseFalse()
    {
        var bytes = new MemoryStream();
        using (var assembly = ReadGame())
        {
            Patcher.Patch(assembly);
            // The patched module goes to memory and is loaded from its bytes, so reflection runs
            // the newly written method.
            assembly.Write(bytes);
        }
        var inventory = System.Reflection.Assembly.Load(bytes.ToArray()).GetType("Inventory");
        var output = new StringWriter();
        var console = Console.Out;
        // The stub reports its call on the console, so output is captured and restored in finally.
        Console.SetOut(output);
        // Type.EmptyTypes selects the added zero-parameter overload, not the stub's own.
        try { inventory.GetMethod("Changed", Type.EmptyTypes).Invoke(Activator.CreateInstance(inventory), null); }
        finally { Console.SetOut(console); }
        Assert.Equal("Inventory.Changed(False, False)", output.ToString().Trim());
    }

    [Fact]
    public void SecondPatchAddsNoSecondChanged()
    {
        using var assembly = ReadGame();
        Patcher.Patch(assembly);
        Patcher.Patch(assembly);
        Assert.Single(assembly.MainModule.GetType("Inventory").Methods, m => m.Name == "Changed" && m.Parameters.Count == 0);
    }

    [Theory]
    [InlineData("Game", true)] // no global Inventory
    [InlineData("", false)] // only Changed(int, bool)
    public void AssemblyWithoutBridgeTargetIsLeftAlone(string space, bool firstIsBool)
    {
        var assembly = AssemblyDefinition.CreateAssembly(new AssemblyNameDefinition("game", new Version()), "game", ModuleKind.Dll);
        var types = assembly.MainModule.TypeSystem;
        // An empty namespace makes the type global; "Game" moves it out.
        var inventory = new TypeDefinition(space, "Inventory", Mono.Cecil.TypeAttributes.Public, types.Object);
        var changed = new MethodDefinition("Changed", Mono.Cecil.MethodAttributes.Public, types.Void);
        changed.Parameters.Add(new ParameterDefinition(firstIsBool ? types.Boolean : types.Int32));
        changed.Parameters.Add(new ParameterDefinition(types.Boolean));
        inventory.Methods.Add(changed);
        assembly.MainModule.Types.Add(inventory);
        Patcher.Patch(assembly);
        // One method left means the patch added nothing.
        Assert.Single(inventory.Methods);
    }
}
