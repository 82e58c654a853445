// The host's part of AutoCAD Civil 3D, standing in for it: opens a drawing and runs each typed command through the
// plug-in's [CommandMethod] method of that global name, then prints the 3D polylines that the command added.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        // The drawing named by the first argument is opened once, and its Database is used for
        // every command typed afterwards, so objects added by earlier commands stay in model space
        // for later ones.
        Database db = Application.DocumentManager.Open(args[0]).Database;
        // Every public method of the loaded assembly that carries CommandMethodAttribute is keyed
        // by its GlobalName with case ignored, so typing "pipe2pline" or "PIPE2PLINE" finds the
        // same method; ToDictionary throws if two methods share a global name.
        var commands = Assembly.Load("SMPipe2Pline").GetTypes().SelectMany(type => type.GetMethods())
            .Where(method => method.GetCustomAttribute<CommandMethodAttribute>() != null)
            .ToDictionary(method => method.GetCustomAttribute<CommandMethodAttribute>().GlobalName, StringComparer.OrdinalIgnoreCase);
        for (; ; )
        {
            Console.Write("Command: ");
            string name = Console.ReadLine();
            // ReadLine returns null at the end of standard input, and that ends the session.
            if (name == null) return;
            MethodInfo command;
            if (!commands.TryGetValue(name.Trim(), out command))
            {
                Console.WriteLine("Unknown command");
                continue;
            }
            // Model space is listed before the command runs so that Except can keep only the
            // objects the command appended.
            var before = ModelSpace(db).ToList();
            // Each command is called as a static method with no arguments. An exception thrown
            // inside it arrives wrapped in TargetInvocationException, only its inner message is
            // shown, and whatever was added before the failure is still printed.
            try { command.Invoke(null, null); }
            catch (TargetInvocationException e) { Console.Write("\nError: " + e.InnerException.Message); }
            Console.WriteLine();
            // Each vertex prints as three invariant-culture decimals, so (1.5, 2, 0.25) gives
            // "1.500,2.000,0.250": commas separate coordinates and spaces separate vertices.
            foreach (Polyline3d polyline in ModelSpace(db).Except(before).OfType<Polyline3d>())
                Console.WriteLine("3D polyline: " + string.Join(" ", polyline.Vertices.Select(v =>
                    string.Format(CultureInfo.InvariantCulture, "{0:F3},{1:F3},{2:F3}", v.X, v.Y, v.Z))));
        }
    }

    /// <summary>
    /// The objects are read into an array before the transaction is disposed.
    /// </summary>
    static DBObject[] ModelSpace(Database db)
    {
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            BlockTable table = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
            BlockTableRecord modelSpace = (BlockTableRecord)tr.GetObject(table[BlockTableRecord.ModelSpace], OpenMode.ForRead);
            return modelSpace.Select(id => tr.GetObject(id, OpenMode.ForRead)).ToArray();
        }
    }
}
