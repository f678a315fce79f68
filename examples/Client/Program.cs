// Does the COM client's part: dotnet run --project examples/Client -- SERVER SERVICE USER PASSWORD
using System;
using System.Linq;
using KactusComBridge;

class Program
{
    static string Show(object value)
    {
        return value is object[] items ? "[" + string.Join(", ", items.Select(Show)) + "]" : Convert.ToString(value);
    }

    static void Main(string[] args)
    {
        using (var bridge = new AppServerBridge())
        {
            // The first argument is the server address and the second the service name, as in the
            // usage line above; both must be set before the login call.
            bridge.Set_Appserver(args[0], args[1]);
            int login = bridge.ProgramLogin(new object[] { args[2], args[3] }, out object data, out string error);
            Console.WriteLine("ProgramLogin: " + login + " " + Show(data) + " " + error);
            // A non-zero code means the login was refused, and every call below needs a signed-in
            // session, so the program stops here.
            if (login != 0)
                return;

            bridge.AsignaEmpresa(new object[] { "01" });
            Console.WriteLine("BuscarFechaServidor: " + bridge.BuscarFechaServidor());
            bridge.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS Clientes (Codigo INTEGER, Nombre TEXT)" }, out _, out error);
            Console.WriteLine("AS_GetProviderNames: " + bridge.AS_GetProviderNames());
            // The values after the SQL text are bound in order as @p1 and @p2.
            int n = bridge.EjecutarSQL(new object[] { "INSERT INTO Clientes VALUES (@p1, @p2)", 1, "Ana" }, out _, out error);
            Console.WriteLine("EjecutarSQL insert: " + n + " " + error);
            n = bridge.EjecutarSQL(new object[] { "SELECT * FROM Clientes WHERE Codigo = @p1", 1 }, out object rows, out error);
            Console.WriteLine("EjecutarSQL select: " + n + " " + Show(rows));
            // A null command text reads the whole Clientes table, a count of -1 sets no row limit,
            // and recs receives the number of rows returned.
            object parameters = DBNull.Value, owner = null;
            Console.WriteLine("AS_GetRecords: " + Show(bridge.AS_GetRecords("Clientes", -1, out int recs, 0, null, ref parameters, ref owner)) + " (" + recs + ")");
        }
    }
}
