// Stand-in for the application server, a whole server program that is not rebuilt here.
// Hosts the bridge's own IAppServerWcf over net.tcp under Mono: mono AppServer.exe PORT USER PASSWORD.
// One in-memory SQLite database; its tables are the providers. Each session keeps its user and company.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Xml;
using KactusComBridge.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppServerWcf : IAppServerWcf
    {
        public static string User, Password;
        static SqliteConnection db;
        private string usuario;
        private string empresa;

        static void Main(string[] args)
        {
            User = args[1];
            Password = args[2];
            db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            Rows("CREATE TABLE Salidas (Programa TEXT, Usuario TEXT, Fecha TEXT)");

            var host = new ServiceHost(typeof(AppServerWcf));
            var endpoint = host.AddServiceEndpoint(typeof(IAppServerWcf), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + args[0] + "/KNmRLiSSWCF");
            foreach (var op in endpoint.Contract.Operations)
            {
                op.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                op.Behaviors.Add(new KnownTypes(op));
            }
            host.Open();
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(new Faults());
            }
            Console.WriteLine("Escuchando en " + endpoint.Address);
            Thread.Sleep(Timeout.Infinite);
        }

        static List<object[]> Run(string sql, object[] values, out int affected)
        {
            lock (db)
            {
                using (var cmd = new SqliteCommand(sql, db))
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        cmd.Parameters.AddWithValue("@p" + (i + 1), values[i]);
                    }
                    using (var reader = cmd.ExecuteReader())
                    {
                        var rows = new List<object[]>();
                        while (reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                        }
                        affected = reader.RecordsAffected;
                        return reader.FieldCount > 0 ? rows : null;
                    }
                }
            }
        }

        static List<object[]> Rows(string sql, params object[] values)
        {
            int affected;
            return Run(sql, values, out affected);
        }

        static string Tabla(object name)
        {
            return "\"" + name.ToString().Replace("\"", "\"\"") + "\"";
        }

        static object[] Columnas(string ProviderName)
        {
            return Rows("SELECT name FROM pragma_table_info(@p1)", ProviderName).Select(r => r[0]).ToArray();
        }

        private void Sesion()
        {
            if (usuario == null)
                throw new FaultException("Sesión no iniciada");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN.Length >= 2 && User.Equals(pDataIN[0]) && Password.Equals(pDataIN[1]))
            {
                usuario = User;
                pDataOUT = new object[] { usuario };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave incorrectos";
            return 1;
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            return string.Join(",", Rows("SELECT name FROM sqlite_master WHERE type = 'table'").Select(r => r[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            return Columnas(ProviderName);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            var rows = CommandText == "" ? Rows("SELECT * FROM " + Tabla(ProviderName)) : Rows(CommandText, Params);
            if (Count >= 0)
                rows = rows.Take(Count).ToList();
            RecsOut = rows.Count;
            return rows.ToArray<object>();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            var errores = new List<string>();
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    Rows("INSERT INTO " + Tabla(ProviderName) + " VALUES (" + string.Join(", ", row.Select((v, i) => "@p" + (i + 1))) + ")", row);
                }
                catch (SqliteException e)
                {
                    errores.Add(e.Message);
                }
            }
            ErrorCount = errores.Count;
            return ErrorCount == 0 ? null : string.Join("\n", errores);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion();
            return Rows("SELECT * FROM " + Tabla(ProviderName) + " WHERE " + Tabla(Columnas(ProviderName)[0]) + " = @p1", Row).FirstOrDefault();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            int affected;
            Run(CommandText, Params as object[] ?? new[] { Params }, out affected);
            Params = affected;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return ProviderName + ": " + string.Join(", ", Data);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Rows("INSERT INTO Salidas VALUES (@p1, @p2, @p3)", pStCodProg, usuario, DateTime.Now.ToString("s"));
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pArrPrograma.Select(p => (object)(pStTipUsua + "/" + pStCodUsua + "/" + p + "?" + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            try
            {
                int affected;
                var rows = Run((string)pDataIN[0], pDataIN.Skip(1).ToArray(), out affected);
                pDataOUT = rows == null ? new object[0] : rows.ToArray<object>();
                pStError = "";
                return rows == null ? affected : rows.Count;
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return -1;
            }
        }
    }

    // Mono ignores [ServiceKnownType] on synchronous operations: object[] inside object is made known here.
    class KnownTypes : DataContractSerializerOperationBehavior
    {
        public KnownTypes(OperationDescription operation) : base(operation)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }).ToList());
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }).ToList());
        }
    }

    // Mono's faults carry no RelatesTo, so a .NET client drops them: each fault is built here with it.
    class Faults : IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Sender"), error.Message), "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }
}
