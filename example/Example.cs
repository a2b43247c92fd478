// Plays the client program's part: Example.exe HOST PORT USER PASSWORD makes each call of the proxy once.
using System;
using Midas;
using ProgramAccess;

class Example
{
    static int Main(string[] args)
    {
        // The one AppServerProxy is held through both interfaces: login and program calls go
        // through IAppServerProxy, the AS_ provider calls through IAppServer.
        AppServerProxy created = new AppServerProxy();
        IAppServerProxy proxy = created;
        IAppServer appServer = created;

        // Needs at least four arguments; with fewer, indexing args throws
        // IndexOutOfRangeException.
        proxy.Set_Appserver(args[0], args[1]);
        object loginData;
        string error;
        // A result of 1 means the login was refused: its error text is printed and the exit code
        // is 1, while any other result goes on.
        if (proxy.ProgramLogin(new object[] { args[2], args[3] }, out loginData, out error) == 1)
        {
            Console.WriteLine(error);
            return 1;
        }
        Print("ProgramLogin", loginData);
        Print("BuscarFechaServidor", proxy.BuscarFechaServidor());

        int count;
        // ownerData is passed by ref, so whatever one call leaves in it goes into the following
        // calls until it is set back to null before AS_GetParams.
        object ownerData = null;
        Print("AS_ApplyUpdates", appServer.AS_ApplyUpdates("Clientes", new object[] { 1, "Ana" }, -1, out count, ref ownerData));
        Print("ErrorCount", count);
        object parameters = DBNull.Value;
        Print("AS_GetRecords", appServer.AS_GetRecords("Clientes", -1, out count, 0, null, ref parameters, ref ownerData));
        Print("RecsOut", count);
        Print("AS_DataRequest", appServer.AS_DataRequest("Clientes", DBNull.Value));
        Print("AS_GetProviderNames", appServer.AS_GetProviderNames());
        parameters = new object[] { "Ana", 1 };
        appServer.AS_Execute("Clientes", "UPDATE CLIENTES SET NOMBRE = :NOMBRE WHERE ID = :ID", ref parameters, ref ownerData);
        Print("AS_Execute OwnerData", ownerData);
        ownerData = null;
        Print("AS_GetParams", appServer.AS_GetParams("Clientes", ref ownerData));
        Print("AS_RowRequest", appServer.AS_RowRequest("Clientes", new object[] { 1 }, 0, ref ownerData));

        object dataOut;
        Print("Generic", proxy.Generic(DBNull.Value, out dataOut));
        Print("Generic pDataOUT", dataOut);
        proxy.ActualizarSalidas("PROG01");
        Print("ActualizarSalidas", "done");
        proxy.BuscarPathProgramaArreglo(new object[] { "PROG01" }, "", "A", args[2], out dataOut);
        Print("BuscarPathProgramaArreglo", dataOut);
        Print("GenerarRMT", proxy.GenerarRMT(new object[] { "RMT", 1 }));
        proxy.AsignaEmpresa(new object[] { 1 });
        Print("AsignaEmpresa", "done");
        Print("EjecutarSQL", proxy.EjecutarSQL(new object[] { "SELECT NOMBRE FROM CLIENTES WHERE ID = :ID", 1 }, out dataOut, out error));
        Print("EjecutarSQL pDataOUT", dataOut);

        created.Dispose();
        return 0;
    }

    /// <summary>
    /// An array prints as its item count, then each item on its own line two spaces further in,
    /// recursing into nested arrays: label X with { 1, "Ana" } prints "X: 2 items", "  [0]: 1", "
    /// [1]: Ana". null and DBNull print by name, anything else through ToString.
    /// </summary>
    static void Print(string label, object value, string indent = "")
    {
        object[] items = value as object[];
        Console.WriteLine(indent + label + ": " + (items != null ? items.Length + " items" : value == null ? "null" : value is DBNull ? "DBNull" : value));
        for (int i = 0; items != null && i < items.Length; i++)
            Print("[" + i + "]", items[i], indent + "  ");
    }
}
