using System;
using System.IO;
using System.Linq;
using Dalsavex.Data;
using Evbetro.Data;
using Newtonsoft.Json;
using Xunit;

/// <summary>
/// The data layer through the first commit's Data classes, each test on its own copy of the shipped dati.db.
/// </summary>
public class DataTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance per test, so every test gets its own folder and database copy.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "evbetro-data-" + Guid.NewGuid().ToString("N"));
    private readonly DB db;

    public DataTests()
    {
        Directory.CreateDirectory(folder);
        // Tests write to the database, so they work on a copy of the shipped file from the output
        // folder.
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StreamingAssets", "dati.db"), Path.Combine(folder, "dati.db"));
        db = new DB(Path.Combine(folder, "dati.db"));
    }

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }

    private int Count(string sql)
    {
        db.Open();
        int n = db.GetDataTable(sql).Rows.Count;
        db.Close();
        return n;
    }

    [Fact]
    public void SitoIsInsertedWithItsIdentityThenUpdatedThenDeleted()
    {
        Sito sito = new Sito(db);
        sito.msnome_sito = "Secca dell'Isuela";
        sito.mslatitudine = "44,3";
        sito.Save();

        // The shipped database already holds the default site with ID 0, so the first insert gets
        // 1.
        Assert.Equal(1, sito.mnID);
        Sito loaded = new Sito(sito.mnID, db);
        Assert.Equal("Secca dell'Isuela", loaded.msnome_sito);
        Assert.Equal("44,3", loaded.mslatitudine);

        loaded.msnome_sito = "Isuela";
        loaded.Save();
        Assert.Equal("Isuela", new Sito(sito.mnID, db).msnome_sito);
        // Two rows: the default site and this one.
        Assert.Equal(2, Count("SELECT ID FROM Siti"));

        loaded.Delete();
        // Only the default site with ID 0 remains.
        Assert.Equal(0, Count("SELECT ID FROM Siti WHERE ID > 0"));
    }

    [Fact]
    public void SubacqueoSavedInsideAnOpenConnectionLeavesItOpen()
    {
        db.Open();
        Subacqueo sub = new Subacqueo(db);
        sub.msnome = "Mario";
        sub.Save();
        // Save opened and closed the database inside the caller's Open.
        Assert.Equal("Mario", db.GetDataRow("SELECT nome FROM Subacquei WHERE ID = " + sub.mnID)["nome"]);
        db.Close();

        Assert.Equal(1, sub.mnID);
    }

    [Fact]
    public void ConfigTakesTheNewestRow()
    {
        db.Open();
        // Columns are ID, ID_Lingua and UM. The row with the higher ID is the one loaded.
        db.ExecuteNonQuery("INSERT INTO ConfigEvbetroUCI VALUES (2, 4, 1)");
        db.Close();

        ConfigEvbetroUCI config = new ConfigEvbetroUCI(db);

        Assert.Equal(2, config.mnID);
        Assert.Equal(4, config.mnID_Lingua);
        Assert.Equal(1, config.mnUM);
    }

    [Fact]
    public void ScubaDiveArraysAndDecimalsSurviveSaveAndReload()
    {
        ScubaDive dive = new ScubaDive(db);
        dive.MixPercOssigeno = new[] { 21, 32, 0 };
        dive.MixPPO2Max = new[] { 1.4f, 1.6f, 0f };
        // Doubles with four decimals must come back exact, not rounded through the float columns.
        dive.PTissueStart = new[] { 0.79, 1.5, 0.7512 };
        dive.mnAirTemperature = 21.5f;
        dive.DiveLenght = TimeSpan.FromMinutes(45);
        dive.Save();

        ScubaDive loaded = new ScubaDive(dive.mnID, db);

        Assert.Equal(new[] { 21, 32, 0 }, loaded.MixPercOssigeno);
        Assert.Equal(new[] { 1.4f, 1.6f, 0f }, loaded.MixPPO2Max);
        Assert.Equal(new[] { 0.79, 1.5, 0.7512 }, loaded.PTissueStart);
        Assert.Equal(21.5f, loaded.mnAirTemperature);
        Assert.Equal(TimeSpan.FromMinutes(45), loaded.DiveLenght);
    }

    [Fact]
    public void BatchRunsEveryStatementAroundAFailingOne()
    {
        db.Open();
        // A restore re-inserts the kept default site with ID 0.
        db.ExecuteNonQuery("INSERT INTO Siti VALUES ('0','0','---','','')$$$\nINSERT INTO Siti VALUES ('7','0','a' || char(36) || 'b','','')$$$\n");
        // Alone, the same failing statement throws: only a batch goes past errors.
        Exception alone = Record.Exception(() => db.ExecuteNonQuery("INSERT INTO Siti VALUES ('0','0','---','','')"));
        db.Close();

        Assert.Equal(1, Count("SELECT ID FROM Siti WHERE ID = 7 AND nome_sito = 'a$b'"));
        Assert.NotNull(alone);
    }

    [Fact]
    public void DataTableSurvivesTheJsonRoundTrip()
    {
        db.Open();
        db.ExecuteNonQuery("INSERT INTO Subacquei VALUES (5, 'Anna', NULL, '', '')");
        DataTable dt = db.GetDataTable("SELECT ID, nome, cognome, Dan_ID, Dan_Password FROM Subacquei ORDER BY ID");
        db.Close();

        DataTable back = JsonConvert.DeserializeObject<DataTable>(JsonConvert.SerializeObject(dt));

        // The existing row and ID 5, ordered by ID, so index 1 is the new one.
        Assert.Equal(2, back.Rows.Count);
        Assert.Equal(new[] { "ID", "nome", "cognome", "Dan_ID", "Dan_Password" }, back[1].Keys);
        // Compared as text, so the test does not depend on the numeric type the JSON round trip
        // gives back.
        Assert.Equal("5", back[1]["ID"].ToString());
        Assert.Equal("Anna", back[1]["nome"]);
        Assert.Same(DBNull.Value, back[1]["cognome"]);
    }

    [Fact]
    public void DeviceIsFoundBySerialAndModelWithItsDiverAndStoredDives()
    {
        Device device = new Device(db);
        device.msserial_number = "305419896";
        device.mnmodel_type = 2;
        device.msname = "305419896";
        device.Save();
        db.Open();
        // The dive tables link to a device by serial number. The '111' row belongs to another
        // device and must not be counted.
        db.ExecuteNonQuery("UPDATE Device SET NomeSub = 'Mario Rossi' WHERE ID = " + device.mnID + "$$$" +
            "INSERT INTO ScubaDive (ProgressiveNumber, ID_Device) VALUES (3, '305419896')$$$" +
            "INSERT INTO FreeDive (ProgressiveNumber, ID_Device) VALUES (4, '305419896')$$$" +
            "INSERT INTO GaugeDive (ProgressiveNumber, ID_Device) VALUES (5, '305419896')$$$" +
            "INSERT INTO ScubaDive (ProgressiveNumber, ID_Device) VALUES (9, '111')");
        db.Close();

        Device found = Device.GetBySerialNumber(db, "305419896", 2);

        Assert.Equal(device.mnID, found.mnID);
        // Same serial with another model is a different device.
        Assert.Null(Device.GetBySerialNumber(db, "305419896", 1));
        Assert.Equal("Mario Rossi", Device.GetSubByDeviceSN(db, "305419896"));
        // An unknown serial gives an empty name, not null.
        Assert.Equal("", Device.GetSubByDeviceSN(db, "111"));
        Assert.Equal(new[] { 3, 4, 5 }, found.ProgressiveNumberDiveCollection.OrderBy(n => n));
    }
}
