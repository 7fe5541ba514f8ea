/*
 * Runs a sample client session against the application server at the host and port given in args.
 * It logs in with the user in args[2] and stops if the login is refused. It then selects a
 * company, stores two records in a provider, reads them back and prints the server date.
 */
using System;
using System.Text;
using KNmActpaBD;

// Hace la parte de un programa cliente: Example.exe host puerto usuario
public static class Program
{
    public static void Main(string[] args)
    {
        KNmActpa kactus = new KNmActpa();
        kactus.Set_Appserver(args[0], args[1]);

        object dataOut;
        string error;
        int login = kactus.ProgramLogin(new object[] { args[2] }, out dataOut, out error);
        Console.WriteLine("ProgramLogin: " + login + " " + error);
        // ProgramLogin returns 1 when the login is refused, with the reason left in error.
        if (login == 1)
            return;

        kactus.AsignaEmpresa(new object[] { "EMPRESA1" });

        int errorCount;
        object ownerData = "";
        object applied = kactus.AS_ApplyUpdates("empleados", Encoding.UTF8.GetBytes("1;Ana\n2;Luis"), 0, out errorCount, ref ownerData);
        // DBNull is printed by name because concatenating DBNull.Value adds an empty string.
        Console.WriteLine("AS_ApplyUpdates: " + (applied is DBNull ? "DBNull" : applied) + ", errores: " + errorCount);

        int recsOut;
        object parameters = DBNull.Value;
        object records = kactus.AS_GetRecords("empleados", -1, out recsOut, 0, "", ref parameters, ref ownerData);
        Console.WriteLine("AS_GetRecords: " + recsOut + " registros");
        // The cast means a records packet of any other type than byte[] throws
        // InvalidCastException here.
        Console.WriteLine(Encoding.UTF8.GetString((byte[])records));

        Console.WriteLine("BuscarFechaServidor: " + kactus.BuscarFechaServidor());
        kactus.Dispose();
    }
}
