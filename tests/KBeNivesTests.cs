using AppServer;
using KBeNivesBD;
using KBeNivesBD.ServiceReference;
using Midas;
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using Xunit;

namespace Tests
{
    // Each test drives KBeNives as the desktop client does, against the stand-in app server hosted on a loopback port.
    public class KBeNivesTests : IDisposable
    {
        private int port;
        private ServiceHost host;
        private KBeNives kbe = new KBeNives();

        public KBeNivesTests()
        {
            // Port 0 lets the OS pick a free port. The listener is stopped so the host can bind
            // that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = KBeNivesWCF.Host(port);
            kbe.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            kbe.Dispose();
            host.Abort();
        }

        private int Login(string user, out object dataOut, out string error)
        {
            return kbe.ProgramLogin(new object[] { user, "empresa1" }, out dataOut, out error);
        }

        private void Login()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Login("ana", out dataOut, out error));
        }

        private void RestartServer(Type service = null)
        {
            host.Abort();
            host = KBeNivesWCF.Host(port, service);
        }

        [Fact]
        public void ProgramLogin_AnswersWithServerReturnAndData()
        {
            object dataOut;
            string error;
            Assert.Equal(1, Login("", out dataOut, out error));
            Assert.Equal("Usuario vacio", error);
            Assert.Equal(0, Login("ana", out dataOut, out error));
            Assert.Equal(new object[] { "ana", "empresa1" }, (object[])dataOut);
        }

        [Fact]
        public void Generic_SendsItemsAndDBNullAsOneEmptyItem()
        {
            Login();
            object dataOut;
            Assert.Equal(2, kbe.Generic(new object[] { "a", 7 }, out dataOut));
            Assert.Equal(new object[] { "a", 7 }, (object[])dataOut);
            Assert.Equal(1, kbe.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_GivesServerClock()
        {
            Login();
            Assert.InRange(kbe.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasAndAsignaEmpresa_FaultBeforeLoginBecomesCOMException()
        {
            Assert.Contains("no se ha iniciado sesion", Assert.Throws<COMException>(() => kbe.ActualizarSalidas("PRG01")).Message);
            Assert.Contains("no se ha iniciado sesion", Assert.Throws<COMException>(() => kbe.AsignaEmpresa(new object[] { "01" })).Message);
            Login();
            kbe.ActualizarSalidas("PRG01");
            kbe.AsignaEmpresa(new object[] { "01" });
        }

        [Fact]
        public void BuscarPathProgramaArreglo_OneEntryPerProgram()
        {
            Login();
            object dataOut;
            kbe.BuscarPathProgramaArreglo(new object[] { "PRG01", "PRG02" }, "-x", "A", "ana", out dataOut);
            Assert.Equal(2, ((object[])dataOut).Length);
        }

        [Fact]
        public void GenerarRMT_ReturnsServerCount()
        {
            Login();
            Assert.Equal(3, kbe.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQL_AnswersWithServerReturnDataAndError()
        {
            Login();
            object dataOut;
            string error;
            Assert.Equal(0, kbe.EjecutarSQL(new object[] { "SELECT 1", 5 }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1", 5 }, (object[])dataOut);
            Assert.Equal(1, kbe.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Sentencia SQL vacia", error);
        }

        [Fact]
        public void DataProviders_ThroughIAppServer()
        {
            Login();
            IAppServer app = kbe;
            byte[] packet = { 1, 2, 3 };
            object owner = null, prms = DBNull.Value;
            int errors, recs;
            Assert.Equal(DBNull.Value, app.AS_ApplyUpdates("dspProviders", packet, -1, out errors, ref owner));
            Assert.Equal(0, errors);
            Assert.Equal(packet, app.AS_GetRecords("dspProviders", -1, out recs, 0, null, ref prms, ref owner));
            Assert.Equal("", owner);
            Assert.Contains("dspProviders", ((string)app.AS_GetProviderNames()).Split(','));
            Assert.Equal(1, app.AS_DataRequest("dspProviders", DBNull.Value));
            Assert.Equal("dspProviders", app.AS_GetParams("dspProviders", ref owner));
            Assert.Equal(5, app.AS_RowRequest("dspProviders", 5, 1, ref owner));
            app.AS_Execute("dspProviders", "UPDATE t", ref prms, ref owner);
            Assert.Equal("UPDATE t", prms);
        }

        [Fact]
        public void AS_GetRecords_AfterServerRestart_ReconnectsAndLogsIn()
        {
            Login();
            RestartServer();
            object owner = null, prms = DBNull.Value;
            int recs;
            Assert.Equal(new byte[0], ((IAppServer)kbe).AS_GetRecords("dspRestart", -1, out recs, 0, "SELECT 2", ref prms, ref owner));
            Assert.Equal("SELECT 2", owner);
        }

        [Fact]
        public void EjecutarSQL_AfterServerRestart_ReconnectsAndLogsIn()
        {
            Login();
            RestartServer();
            object dataOut;
            string error;
            Assert.Equal(0, kbe.EjecutarSQL(new object[] { "SELECT 3" }, out dataOut, out error));
        }

        // The stand-in, but EjecutarSQL and AS_ApplyUpdates answer only after the client's operation timeout (one minute).
        public class SlowServer : KBeNivesWCF, IKBeNivesWCF
        {
            /// <summary>
            /// The count is static so it outlives the per-session instances. Only the timeout test
            /// hosts this class.
            /// </summary>
            public static int Runs;

            /// <summary>
            /// Because IKBeNivesWCF is listed again, the class re-implements the interface, so
            /// these new methods answer these two operations. All other operations still go to the
            /// base class.
            /// </summary>
            public new int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
            {
                Interlocked.Increment(ref Runs);
                Thread.Sleep(TimeSpan.FromSeconds(65));
                return base.EjecutarSQL(pDataIN, out pDataOUT, out pStError);
            }

            public new object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
            {
                Interlocked.Increment(ref Runs);
                Thread.Sleep(TimeSpan.FromSeconds(65));
                return base.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
            }
        }

        [Fact]
        public void EjecutarSQLAndAS_ApplyUpdates_TimedOut_AreNotSentAgain()
        {
            Login();
            // Before the slow call, the client is pointed at the restarted host and logged in
            // again.
            RestartServer(typeof(SlowServer));
            kbe.Set_Appserver("localhost", port.ToString());
            Login();
            object dataOut, owner = null;
            string error;
            int errors;
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => kbe.EjecutarSQL(new object[] { "UPDATE t" }, out dataOut, out error)).Message);
            // The client is set up and logged in again after the timeout, so the second slow call
            // starts from the same state as the first.
            kbe.Set_Appserver("localhost", port.ToString());
            Login();
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => ((IAppServer)kbe).AS_ApplyUpdates("dspSlow", new byte[] { 1 }, -1, out errors, ref owner)).Message);
            // Runs is incremented at the start of each call, so a resend after a timeout would
            // push it above 2.
            Assert.Equal(2, SlowServer.Runs);
        }

        [Fact]
        public void Generic_AfterServerRestart_GivesInactivityMessage()
        {
            Login();
            RestartServer();
            object dataOut;
            // Unlike EjecutarSQL and AS_GetRecords, Generic is expected to report the lost session
            // with the inactivity message.
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => kbe.Generic(new object[] { "a" }, out dataOut)).Message);
        }
    }
}
