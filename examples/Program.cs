/*
 * Builds a two-table DataSet in memory (Customers with two rows, Orders with three), locates two
 * .fr3 templates in the application's folder, and drives the FastReportService singleton through
 * its whole life: event hooks, setup, two ShowReport calls on both templates, a designer session
 * whose output goes to Designed.fr3, and unload.
 */
namespace Example {
    using System;
    using System.Data;
    using System.IO;
    using FRInterop;

    /// <summary>
    /// A calling program's part: registers the engine for the current user, previews and prints
    /// two templates as one document with a DataSet, designs one template, and unloads.
    /// </summary>
    internal static class Program {
        private static void Main() {
            DataSet ds = new DataSet("Shop");
            DataTable customers = ds.Tables.Add("Customers");
            customers.Columns.Add("Id", typeof(int));
            customers.Columns.Add("Name");
            customers.Columns.Add("City");
            customers.Rows.Add(1, "Ann Lee", "Oslo");
            customers.Rows.Add(2, "Bob Stone", "Rome");
            DataTable orders = ds.Tables.Add("Orders");
            orders.Columns.Add("Id", typeof(int));
            orders.Columns.Add("CustomerId", typeof(int));
            orders.Columns.Add("Total", typeof(decimal));
            orders.Rows.Add(101, 1, 12.50m);
            orders.Rows.Add(102, 2, 7.25m);
            orders.Rows.Add(103, 1, 30.00m);

            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string customersFr3 = Path.Combine(folder, "Customers.fr3");
            string ordersFr3 = Path.Combine(folder, "Orders.fr3");

            FastReportService service = FastReportService.Instance;
            // Both handlers are attached before InitializeService and UnloadService run, so they
            // are in place for any raise from those calls.
            service.Initialize += delegate { Console.WriteLine("Initialize was raised."); };
            service.Unload += delegate { Console.WriteLine("Unload was raised."); };
            service.CustomRegSvr = true;
            service.InitializeService();

            // The two ShowReport calls pass the same data and both templates, and differ only in
            // the fifth argument.
            service.ShowReport(null, null, ds, true, false, null, customersFr3, ordersFr3);
            service.ShowReport(null, null, ds, true, true, null, customersFr3, ordersFr3);

            string result = Path.Combine(folder, "Designed.fr3");
            // File.Create makes or truncates Designed.fr3 before the designer runs, and the using
            // block closes it afterwards.
            using (FileStream stream = File.Create(result))
                service.ShowDesigner(null, null, ds, null, customersFr3, stream);
            Console.WriteLine("The designer's result was saved to {0}", result);

            service.UnloadService();
        }
    }
}
