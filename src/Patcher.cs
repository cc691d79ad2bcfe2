using System;
using System.Collections.Generic;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace InventoryChangedCompat
{
    // Restores a parameterless `Inventory.Changed()` for mods that still call it.
    // If the game assembly only has `Changed(bool, bool)`, this patch injects a thin 0-arg
    // delegator that forwards to the existing 2-arg overload with (false, false).
    public static class Patcher
    {
        private static void Say(string msg) => Console.WriteLine($"[InventoryChangedCompat] {msg}");

        public static IEnumerable<string> TargetDLLs => new[] { "assembly_valheim.dll" };

        public static void Patch(AssemblyDefinition assembly)
        {
            // The lookup uses the bare name "Inventory", so it only matches a type in the global
            // namespace.
            var inv = assembly.MainModule.GetType("Inventory");
            if (inv == null) { Say("WARN: Inventory type not found; nothing to do."); return; }

            MethodDefinition zeroArg = null, twoArg = null;
            foreach (var m in inv.Methods)
            {
                if (m.Name != "Changed") continue;
                if (m.Parameters.Count == 0) zeroArg = m;
                // Both parameters must be bool, so any other two-argument Changed overload is
                // never chosen as the target.
                if (m.Parameters.Count == 2 &&
                    m.Parameters[0].ParameterType.MetadataType == MetadataType.Boolean &&
                    m.Parameters[1].ParameterType.MetadataType == MetadataType.Boolean)
                    twoArg = m;
            }

            // A second parameterless Changed with the same signature would give the type a
            // duplicate method, so an existing one stops the patch.
            if (zeroArg != null) { Say("Inventory.Changed() already present; no patch needed."); return; }
            if (twoArg == null) { Say("WARN: Inventory.Changed(bool,bool) not found; cannot bridge."); return; }

            // Method IL layout:
            //   IL_0000: ldarg.0
            //   IL_0001: ldc.i4.0
            //   IL_0002: ldc.i4.0
            //   IL_0003: call Inventory::Changed(bool,bool)
            //   IL_0008: ret
            var def = new MethodDefinition(
                "Changed",
                Mono.Cecil.MethodAttributes.Public | Mono.Cecil.MethodAttributes.HideBySig,
                assembly.MainModule.TypeSystem.Void);

            // No Static attribute is set, so argument 0 is the instance and is passed on as
            // `this`.
            var il = def.Body.GetILProcessor();
            il.Append(il.Create(OpCodes.Ldarg_0));
            // In IL, 0 stands for false for each bool argument.
            il.Append(il.Create(OpCodes.Ldc_I4_0));
            il.Append(il.Create(OpCodes.Ldc_I4_0));
            // A plain call binds to this exact overload and does not go through virtual dispatch.
            il.Append(il.Create(OpCodes.Call, twoArg));
            il.Append(il.Create(OpCodes.Ret));

            inv.Methods.Add(def);
            Say("Injected Inventory.Changed() -> Changed(false, false) [restores pre-1.0 overload for AzuCraftyBoxes and similar mods]");
        }
    }
}
