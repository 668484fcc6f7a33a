using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmNcricBD;
using KNmNcricServer;
using Xunit;

public class ServidorDePrueba : IDisposable
{
    /// <summary>
    /// This port differs from 8532, so the restart test can close its own host without touching
    /// this shared one.
    /// </summary>
    public const string Servidor = "localhost:8531";
    public readonly ServiceHost Host;

    public ServidorDePrueba()
    {
        // Users is static, so this entry also serves the separate host opened on 8532.
        KNmNcricService.Users["ana"] = "secreta";
        Host = KNmNcricService.Host("net.tcp://" + Servidor + "/KNmNcric");
    }

    public void Dispose()
    {
        Host.Close();
    }
}

public class KNmNcricTests : IClassFixture<ServidorDePrueba>
{
    /// <summary>
    /// xUnit builds a new test class instance for each test, so every test starts with a fresh
    /// client.
    /// </summary>
    readonly KNmNcric server = new KNmNcric();

    /// <summary>
    /// Ingresar logs in as ana and checks code 0. It also checks that the first output item is the
    /// user name. It returns the same field so calls can be chained.
    /// </summary>
    KNmNcric Ingresar(string servidor = ServidorDePrueba.Servidor)
    {
        object datos;
        string error;
        server.Set_Appserver(servidor, "KNmNcric");
        Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secreta", "", "" }, out datos, out error));
        Assert.Equal("ana", ((object[])datos)[0]);
        return server;
    }

    [Fact]
    public void LoginWithWrongPasswordGivesCodeAndText()
    {
        object datos;
        string error;
        // The test logs in, points the client at the server again, and then expects the wrong
        // password to be refused with a nonzero code.
        Ingresar().Set_Appserver(ServidorDePrueba.Servidor, "KNmNcric");
        Assert.NotEqual(0, server.ProgramLogin(new object[] { "ana", "mala", "", "" }, out datos, out error));
        Assert.Contains("incorrectos", error);
    }

    [Fact]
    public void ReadsThroughProvider()
    {
        Ingresar();
        object owner = "o", parametros = DBNull.Value;
        int registros;
        // No company is set yet, so the provider name is just "dsp" and the echo ends with an
        // empty company.
        Assert.Equal("dsp|ana|", server.AS_GetProviderNames());
        Assert.Equal("dspA|o|ana|", server.AS_GetParams("dspA", ref owner));
        // DBNull arrives as one item that prints empty, which gives "SELECT||o" and RecsOut 1.
        Assert.Equal("dspA|5|0|SELECT||o|ana|", server.AS_GetRecords("dspA", 5, out registros, 0, "SELECT", ref parametros, ref owner));
        Assert.Equal(1, registros);
        Assert.Equal("", parametros);
        parametros = 7;
        // The scalar 7 arrives as a one-item array, so registros is 1. The null CommandText prints
        // empty.
        Assert.Equal("dspA|-1|0||7|o|ana|", server.AS_GetRecords("dspA", -1, out registros, 0, null, ref parametros, ref owner));
        Assert.Equal(1, registros);
        parametros = new object[] { 1, "b" };
        server.AS_GetRecords("dspA", -1, out registros, 0, "", ref parametros, ref owner);
        // A two-item array passes through unchanged, so RecsOut is 2.
        Assert.Equal(2, registros);
        Assert.Equal("dspA|fila|2|o|ana|", server.AS_RowRequest("dspA", "fila", 2, ref owner));
        // Array items are joined with ","; this echo carries no OwnerData.
        Assert.Equal("dspA|a,1|ana|", server.AS_DataRequest("dspA", new object[] { "a", 1 }));
        Assert.Equal("dspA||ana|", server.AS_DataRequest("dspA", DBNull.Value));
    }

    [Fact]
    public void WritesThroughProvider()
    {
        Ingresar();
        object owner = "o", parametros = "p";
        int errores = -1;
        // The stub returns null, which the client hands back as DBNull.Value. OwnerData is
        // replaced by the echo.
        Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("dspA", "delta", 3, out errores, ref owner));
        Assert.Equal(0, errores);
        Assert.Equal("dspA|delta|3|o|ana|", owner);
        server.AS_Execute("dspB", "DELETE", ref parametros, ref owner);
        // The echo nests the previous owner: "dspB|DELETE|p|" + "dspA|delta|3|o|ana|" + "|ana|".
        Assert.Equal("dspB|DELETE|p|dspA|delta|3|o|ana||ana|", owner);
    }

    [Fact]
    public void GenericSendsDBNullAsOneEmptyItem()
    {
        object datos;
        // DBNull becomes one empty item. Generic therefore returns 1, and the echo is "|ana|".
        Assert.Equal(1, Ingresar().Generic(DBNull.Value, out datos));
        Assert.Equal("|ana|", ((object[])datos)[0]);
        Assert.Equal(2, server.Generic(new object[] { "x", 2 }, out datos));
        Assert.Equal("x|2|ana|", ((object[])datos)[0]);
    }

    [Fact]
    public void BuscarFechaServidorGivesServerClock()
    {
        // The one-minute window allows for the time between the server's clock read and the check
        // here.
        Assert.InRange(Ingresar().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ProgramCalls()
    {
        object datos;
        string error;
        // This call has no result, so the test only shows that no fault is raised.
        Ingresar().ActualizarSalidas("NM001");
        server.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "p", "A", "ana", out datos);
        // Each program is echoed with the parameters, the user type, the user code and then the
        // session user.
        Assert.Equal(new object[] { "NM001|p|A|ana|ana|", "NM002|p|A|ana|ana|" }, (object[])datos);
        Assert.Equal(3, server.GenerarRMT(new object[] { 1, 2, 3 }));
        server.AsignaEmpresa(new object[] { "420" });
        Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
        // AsignaEmpresa set the session's company, so the echo now ends with 420 instead of empty.
        Assert.Equal("SELECT 1|ana|420", ((object[])datos)[0]);
        Assert.Equal("", error);
    }

    [Fact]
    public void ServerFaultBeforeLoginIsCOMException()
    {
        object datos;
        string error;
        // No ProgramLogin is made. The stub's per-session user is null, so its fault must reach
        // the caller as COMException.
        server.Set_Appserver(ServidorDePrueba.Servidor, "KNmNcric");
        Assert.Contains("No hay una sesión abierta", Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error)).Message);
        Assert.Contains("No hay una sesión abierta", Assert.Throws<COMException>(() => server.AS_GetProviderNames()).Message);
    }

    [Fact]
    public void RestartedServerGivesInactivityMessage()
    {
        // This test uses its own host so that closing it leaves the fixture's host running.
        var host = KNmNcricService.Host("net.tcp://localhost:8532/KNmNcric");
        Ingresar("localhost:8532");
        host.Close();
        // A reopened host has no record of the earlier login, so the next call must fail with a
        // message containing "inactividad".
        host = KNmNcricService.Host("net.tcp://localhost:8532/KNmNcric");
        try
        {
            Assert.Contains("inactividad", Assert.Throws<COMException>(() => server.BuscarFechaServidor()).Message);
        }
        finally
        {
            // The finally block closes the second host even when the assertion fails.
            host.Close();
        }
    }

    [Fact]
    public void DisposeClosesChannel()
    {
        // Disposing a client that never connected must not throw.
        new KNmNcric().Dispose();
        Ingresar().Dispose();
        // After Dispose, the same client must throw rather than reach the server.
        Assert.Throws<COMException>(() => server.BuscarFechaServidor());
    }
}
