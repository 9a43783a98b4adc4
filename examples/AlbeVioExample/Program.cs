/*
 * Connects and logs in through VelmevikApplication, then builds one sales invoice. New gives an
 * empty document, DataFields takes the header values and two STLINE lines, and Post saves it. A
 * LOGICALREF of 0 after Post counts as failure and ErrorMessage is printed; otherwise the header's
 * and each line's LOGICALREF are printed. The exit code is 2 for wrong arguments, 1 for a failed
 * login or save, and 0 for a saved invoice.
 */
using System;
using AlbeVio;

namespace AlbeVioExample
{
    /// <summary>
    /// Logs in through the library and saves a sales invoice with two stock lines.
    /// Arguments: server (127.0.0.1,port) database user password firm period.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 6)
            {
                Console.WriteLine("usage: AlbeVioExample <server> <database> <user> <password> <firm> <period>");
                return 2;
            }

            VelmevikApplication app = new VelmevikApplication();
            // ConnectionEx takes user, password, database and server, which is not the
            // command-line order, so the arguments go in as 2, 3, 1, 0.
            app.ConnectionEx(args[2], args[3], args[1], args[0]);
            if (!app.LoginEx(args[2], args[3], int.Parse(args[4]), int.Parse(args[5]), 0))
            {
                Console.WriteLine("Login failed for user " + args[2] + ".");
                app.Close();
                return 1;
            }
            Console.WriteLine("Logged in as " + args[2] + " on firm " + args[4] + ", period " + args[5] + ".");

            IData invoice = app.NewDataObject(DataObjectType.doSalesInvoice);
            invoice.New();
            // FICHENO comes from the clock time: 14:05:09 gives "EX-140509".
            invoice.DataFields.DBFieldByName("FICHENO").Value = "EX-" + DateTime.Now.ToString("HHmmss");
            invoice.DataFields.DBFieldByName("DATE_").Value = DateTime.Today;
            IDataFields lines = invoice.DataFields.DBFieldByName("STLINE").Lines;
            AddLine(lines, 2, 15.5);
            AddLine(lines, 1, 40);
            invoice.Post();

            int logicalRef = invoice.DataFields.DBFieldByName("LOGICALREF").AsInteger;
            if (logicalRef == 0)
            {
                Console.WriteLine("The invoice was not saved:" + invoice.ErrorMessage);
            }
            else
            {
                Console.WriteLine("Invoice saved, LOGICALREF " + logicalRef + ".");
                for (int i = 0; i < lines.RecordCount; i++)
                    Console.WriteLine("Line " + (i + 1) + " saved, LOGICALREF " + lines[i].DBFieldByName("LOGICALREF").AsInteger + ".");
            }
            app.Close();
            return logicalRef == 0 ? 1 : 0;
        }

        static void AddLine(IDataFields lines, double amount, double price)
        {
            lines.AppendLine();
            // The appended line is read back as the last one: after the first AppendLine,
            // RecordCount is 1, so it is lines[0].
            IFields line = lines[lines.RecordCount - 1];
            line.DBFieldByName("AMOUNT").Value = amount;
            line.DBFieldByName("PRICE").Value = price;
        }
    }
}
