// Stand-in for the game's assembly_valheim.dll: only the overload that the patch bridges to.
using System;

public class Inventory
{
    public void Changed(bool first, bool second) => Console.WriteLine($"Inventory.Changed({first}, {second})");
}
