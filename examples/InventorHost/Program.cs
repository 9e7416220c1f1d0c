using System;
using Inventor;
using Model.Impl.Inventor.AddIn;
using PRIBEREN.Model;

namespace InventorHost
{
    /// <summary>
    /// Does the host's part: opens an assembly, loads and activates the add-in, lists its commands,
    /// runs the command named on the command line and deactivates the add-in again.
    /// </summary>
    static class Program
    {
        /// <summary>The commands that work on the elements of a facade; the others work on an element.</summary>
        static readonly string[] FacadeCommands = { "ConnectElement", "ReplaceWithElementCopy", "LogiElementConnect", "LogiElementUpdate", "DetachFromSurface", "LogiElementImport" };

        static int Main(string[] args)
        {
            var host = new Application();
            var assembly = (AssemblyDocument)host.Documents.Add(DocumentTypeEnum.kAssemblyDocumentObject,
                host.FileManager.GetTemplateFile(DocumentTypeEnum.kAssemblyDocumentObject));
            // Marked as the program marks an element (or facade) assembly it saves, so the add-in
            // takes it as the current element.
            var type = args.Length > 0 && Array.IndexOf(FacadeCommands, args[0]) >= 0 ? "Facade" : "Element";
            assembly.ComponentDefinition.AttributeSets.Add("GEN").Add("ElementComponentType", ValueTypeEnum.kStringType, type);
            host.ActiveDocument = assembly;

            var server = new AddInServer();
            server.Activate(new ApplicationAddInSite(host), true);
            var app = (IApplication)server.AutomationInterface;
            Console.WriteLine("Add-in activated on " + assembly.DisplayName + "; current element: "
                + (app.CurrentObject == null ? "none" : app.CurrentObject.Source.GetType().Name + " of " + assembly.DisplayName));

            Console.WriteLine("Commands:");
            foreach (var button in host.CommandManager.ControlDefinitions)
                Console.WriteLine("  " + button.DisplayName);

            int result = 0;
            if (args.Length > 0)
            {
                var command = app.GetCommandByName(args[0]) as InvCommand;
                if (command == null)
                {
                    Console.WriteLine("No command is named " + args[0] + ".");
                    result = 1;
                }
                else
                {
                    try
                    {
                        command.Show();
                        // Show makes no view when the command lacks what it works on.
                        Console.WriteLine(command.Step == "closed" ? command.Name + ": the window was shown and closed."
                            : command.Name + ": no window, it lacks what it works on (active document: " + host.ActiveDocument.DocumentType + ", current element: " + (app.CurrentObject?.Source.GetType().Name ?? "none")
                                + ", LogiKal link: " + (app.LogiKal == null ? "none" : "found") + ", ERP: " + (app.ERPSystem == null ? "none" : "found") + ").");
                    }
                    catch (Exception ex)
                    {
                        // On Mono the first WPF type a command touches throws: report the step.
                        var inner = ex;
                        while (inner.InnerException != null)
                            inner = inner.InnerException;
                        Console.WriteLine(command.Name + " stopped while " + command.Step + ": " + inner.GetType().Name + ": " + inner.Message);
                    }
                }
            }

            server.Deactivate();
            Console.WriteLine("Add-in deactivated.");
            return result;
        }
    }
}
