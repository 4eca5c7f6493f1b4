using System;
using System.Collections.Generic;
using UnityEngine;
using LORMETRO.Widgets.Table;
using Dalsavex.Data;
using I2.Loc;
using UnityEngine.UI;
using Newtonsoft.Json;
using Evbetro;
using Evbetro.Data;

/// <summary>
/// Gestisce la tabella con le informazioni sui subacquei
/// </summary>
public class TableManager: MonoBehaviour
{
    Table tableLingue;
    Table tableSub;
    Table tableSiti;
    /// <summary>
    /// Maps the "del" key, which each row puts in its image cell, to the delete sprite. The tables
    /// resolve image cells through this map.
    /// </summary>
    private Dictionary<string, Sprite> spriteDict = new Dictionary<string, Sprite>();
    public Sprite spriteDelete;
    public GameObject PnlAggiungiSubacqueo;
    public GameObject PnlAggiungiSito;
    PnlAggiungiSito addsit;

	// Use this for initialization
	void Start () {
        // Dictionary.Add throws on a duplicate key, so the map is cleared first.
        spriteDict.Clear();
        spriteDict.Add("del", spriteDelete);
	}

    /// <summary>
    /// Mostra la tabella di selezione della lingua
    /// </summary>
    private void SetupTableLingue(string dt)
    {
        DataTable dataSet = JsonConvert.DeserializeObject<DataTable>(dt);

        tableLingue = GameObject.Find("GrigliaLingue").GetComponent<Table>();
  
        // reset the table
        tableLingue.ResetTable();

        Column col;
        col = tableLingue.AddTextColumn(ScriptLocalization.Get("TitoloLingue"));
        col.horAlignment = Column.HorAlignment.LEFT;

        // initialize the table
        tableLingue.Initialize(onLinguaSelectedWithCol);

        // display data
        if (dataSet.Rows.Count > 0)
        {
            for (int i = 0; i < dataSet.Rows.Count; i++)
            {
                // The uid is the source row index as a string. The selection handler parses it
                // back to index Globals.DtLingue, so dt must list the same rows in the same order.
                Datum datum = Datum.Body(i.ToString());
                datum.elements.Add(dataSet.Rows[i]["lingua"].ToString());
                tableLingue.data.Add(datum);
            }
        }

        // start the table
        tableLingue.StartRenderEngine();

        // apertura apertura db sqlite per lettura lingua predefinita
        Globals.Db.Open();

        // recupero informazioni sul db
        DataRow row = Globals.Db.GetDataRow("SELECT ID_Lingua FROM ConfigEvbetroUCI WHERE ID = 1");

        // chiusura db sqlite
        Globals.Db.Close();

        // marca elemento della griglia come selezionata
        Table table;
        table = GameObject.Find("GrigliaLingue").GetComponent<Table>();
        // The grid row is ID_Lingua minus 1, which assumes row i holds language ID i+1; e.g.
        // ID_Lingua 3 selects row 2.
        table.SetSelected(0, System.Convert.ToInt32(row["ID_Lingua"].ToString())-1, true);
        GameObject.Find("PanelImpostaLingua").SendMessage("setLingua", System.Convert.ToInt32(row["ID_Lingua"].ToString()));
    }

    /// <summary>
    /// Mostra la tabella di selezione del Subacqueo
    /// </summary>
    private void SetupTableSub(string dt)
    {
        DataTable dataSet = JsonConvert.DeserializeObject<DataTable>(dt);

        tableSub = GameObject.Find("GrigliaSub").GetComponent<Table>();
  
        // reset the table
        tableSub.ResetTable();

        Column col;
        col = tableSub.AddTextColumn("Nome Subacqueo");
        col.horAlignment = Column.HorAlignment.LEFT;
        // The image column, at index 1, shows the "del" sprite, and the handler deletes when this
        // column is clicked.
        col = tableSub.AddImageColumn(null, null, 20, 20);
        col.horAlignment = Column.HorAlignment.CENTER;

        // initialize the table
        tableSub.Initialize(onSubSelectedWithCol, spriteDict);

        // display data
        if (dataSet.Rows.Count > 0)
        {
            for (int i = 0; i < dataSet.Rows.Count; i++)
            {
                Datum datum = Datum.Body(i.ToString());

                datum.elements.Add(dataSet.Rows[i]["nome"].ToString());
                datum.elements.Add("del");

                tableSub.data.Add(datum);
            }
        }

        // start the table
        tableSub.StartRenderEngine();
    }

    /// <summary>
    /// Mostra la tabella di selezione dei Siti
    /// </summary>
    private void SetupTableSiti(string dt)
    {
        DataTable dataSet = JsonConvert.DeserializeObject<DataTable>(dt);

        tableSiti = GameObject.Find("GrigliaSiti").GetComponent<Table>();
  
        // reset the table
        tableSiti.ResetTable();

        Column col;
        col = tableSiti.AddTextColumn("-----");
        col.horAlignment = Column.HorAlignment.LEFT;
        col = tableSiti.AddImageColumn(null, null, 20, 20);
        col.horAlignment = Column.HorAlignment.CENTER;

        // initialize the table
        tableSiti.Initialize(onSitoSelectedWithCol, spriteDict);

        // display data
        if (dataSet.Rows.Count > 0)
        {
            for (int i = 0; i < dataSet.Rows.Count; i++)
            {
                // Row 0 is never listed, but uids keep the source index, so they still point at
                // the right row of Globals.DtSiti.
                if (i > 0)
                {
                    Datum datum = Datum.Body(i.ToString());
                    datum.elements.Add(dataSet.Rows[i]["nome_sito"].ToString());
                    datum.elements.Add("del");
                    tableSiti.data.Add(datum);
                }
            }
        }

        // start the table
        tableSiti.StartRenderEngine();
    }

    /// <summary>
    /// Aggiorna i dati sulla pagina di utenza
    /// </summary>
    private void onLinguaSelectedWithCol(Datum datum, Column column)
    {
        string colIdx = "-1";
        // A null column leaves colIdx at "-1" and nothing happens.
        if (column != null)
        {
            colIdx = column.idx.ToString();

            DataRow dr = Globals.DtLingue[int.Parse(datum.uid)];
            GameObject.Find("PanelImpostaLingua").SendMessage("setLingua", System.Convert.ToInt32(dr["ID"].ToString()));
        }
    }

    /// <summary>
    /// Aggiorna i dati sulla pagina di utenza
    /// </summary>
    private void onSubSelectedWithCol(Datum datum, Column column)
    {
        string colIdx = "-1";
        if (column != null)
        {
            colIdx = column.idx.ToString();

            // lista dei subacquei
            DataRow dr = Globals.DtSubacquei[int.Parse(datum.uid)];
            Subacqueo sel = new Subacqueo(int.Parse(dr["ID"].ToString()), Globals.Db);

            // solo per gli altri subacquei che non siano il subacqueo predefinito!
            if (int.Parse(dr["ID"].ToString()) != 0)
            {
                // Column 1 is the delete image and column 0 the name. The record with ID 0 is
                // never edited or deleted here.
                if (int.Parse(colIdx) == 1)
                {
                    // rimozione dell'utente
                    sel.Delete();
                    // Globals.DtSubacquei is reloaded before rebuilding, so the new row uids index
                    // the list without the deleted record.
                    Subacqueo.fillSubacquei();
                    SetupTableSub(JsonConvert.SerializeObject(Globals.DtSubacquei));
                }
                else if (int.Parse(colIdx) == 0)
                {
                    // se seleziono una riga della griglia lancio la finestra di modifica delle informazioni anagrafiche del subacqueo
                    PnlAggiungiSubacqueo.SetActive(true);

                    // The panel is activated first because GameObject.Find returns only active
                    // objects; its input fields are not found while it is hidden.
                    GameObject.Find("InputFieldNomeSub").GetComponent<InputField>().text = dr["nome"].ToString();
                    GameObject.Find("InputFieldCognomeSub").GetComponent<InputField>().text = dr["cognome"].ToString();
                    GameObject.Find("InputFieldDanID").GetComponent<InputField>().text = dr["Dan_ID"].ToString();
                    GameObject.Find("InputFieldDanPassword").GetComponent<InputField>().text = dr["Dan_Password"].ToString();
                    GameObject.Find("PanelListaSubacquei/SelectedID").GetComponent<Text>().text = dr["ID"].ToString();

                }
            }
        }
    }

    /// <summary>
    /// Aggiorna i dati sulla pagina di utenza
    /// </summary>
    private void onSitoSelectedWithCol(Datum datum, Column column)
    {
        string colIdx = "-1";
        if (column != null)
        {
            colIdx = column.idx.ToString();

            // lista dei Siti
            DataRow dr = Globals.DtSiti[System.Convert.ToInt32(datum.uid)];
            Sito sel = new Sito(int.Parse(dr["ID"].ToString()), Globals.Db);

            // solo per gli altri Siti che non siano il Sito predefinito!
            if (int.Parse(dr["ID"].ToString()) != 0)
            {
                if (int.Parse(colIdx) == 1)
                {
                    // rimozione del sito
                    Globals.Db.Open();
                    // Dives in all three tables are moved to site 0 before the site is deleted, so
                    // none keeps an ID that no longer exists.
                    Globals.Db.ExecuteNonQuery("UPDATE FreeDive SET ID_Sito=0 WHERE ID_Sito=" + sel.mnID);
                    Globals.Db.ExecuteNonQuery("UPDATE GaugeDive SET ID_Sito=0 WHERE ID_Sito=" + sel.mnID);
                    Globals.Db.ExecuteNonQuery("UPDATE ScubaDive SET ID_Sito=0 WHERE ID_Sito=" + sel.mnID);
                    Globals.Db.Close();

                    // rimozione vera e propria
                    sel.Delete();
                    // Globals.DtSiti is refreshed first and the grid rebuilt from it, so uids
                    // match the new list.
                    Sito.fillSiti();

                    SetupTableSiti(JsonConvert.SerializeObject(Globals.DtSiti));
                }
                else if (int.Parse(colIdx) == 0)
                {
                    // The panel is activated before the lookups below, since GameObject.Find skips
                    // inactive objects.
                    PnlAggiungiSito.SetActive(true);

                    GameObject.Find("PanelListaSiti/SelectedID").GetComponent<Text>().text = dr["ID"].ToString();

                    GameObject.Find("InputFieldNomeSito").GetComponent<InputField>().text = dr["nome_sito"].ToString();
                    GameObject.Find("InputDataLatitudine").GetComponent<InputField>().text = dr["latitudine"].ToString();
                    GameObject.Find("InputDataLongitudine").GetComponent<InputField>().text = dr["longitudine"].ToString();
                }
            }
        }
    }
}
