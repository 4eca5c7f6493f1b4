using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Evbetro;
using Dalsavex.Data;

/// <summary>
/// The logbook list: the connected device's dives that pass the filter panel, newest first.
/// Selecting a row shows that dive in the chart and in the hidden labels the other panels read.
/// </summary>
public class ScrollerController : MonoBehaviour
{
    /// <summary>
    /// Held here because the filter panel can be inactive when the list reloads.
    /// </summary>
    public PnlFiltriApertoManager Filtri;
    /// <summary>
    /// One sprite per dive type: 0 air, 1 nitrox, 2 free, 3 gauge.
    /// </summary>
    public Sprite[] ImmaginiTipoImmersione = new Sprite[4];
    public Text SelectedDiveID;
    public Text SelectedDiveType;
    public Text SelectedPuntoImmersione;
    public Text SelectedSubacqueo;
    public ZenFulcrum.EmbeddedBrowser.GraficoManager Grafico;

    public List<LogbookData> Items = new List<LogbookData>();
    /// <summary>
    /// One line per item: IdDive DiveType DataImmersione NomeSub NomeSito.
    /// </summary>
    public List<string> Righe
    {
        get { return Items.Select(i => i.IdDive + " " + i.DiveType + " " + i.DataImmersione + " " + i.NomeSubImmersione + " " + i.NomeSitoImmersione).ToList(); }
    }

    private static readonly string[] TipiImmersione = { "Air", "Nitrox", "Free dive", "Gauge" };
    private List<DataRow> _rows;

    public void Reload()
    {
        List<KeyValuePair<DateTime, DataRow>> dives = new List<KeyValuePair<DateTime, DataRow>>();
        if (Globals.ConnectedDevice != null)
        {
            foreach (DataTable dt in new DataTable[] { Globals.ConnectedDevice.DtScuba, Globals.ConnectedDevice.DtFree, Globals.ConnectedDevice.DtGauge })
            {
                foreach (DataRow dr in dt.Rows)
                {
                    DateTime start = DateTime.ParseExact(dr["DiveStart"].ToString(), "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    // Dates compare by day, so the whole day of data_a is kept.
                    if (start.Date < Filtri.data_da?.Date || start.Date > Filtri.data_a?.Date || !Filtri.diveTypes[Convert.ToInt32(dr["DiveType"])])
                        continue;
                    if (!string.IsNullOrEmpty(Filtri.nomeSubacqueo) && dr["NomeSub"].ToString() != Filtri.nomeSubacqueo)
                        continue;
                    // idSitoImmersione is the filter dropdown's index into Globals.DtSiti; 0 means no filter.
                    if (Filtri.idSitoImmersione != 0 && dr["ID_Sito"].ToString() != Globals.DtSiti[Filtri.idSitoImmersione]["ID"].ToString())
                        continue;
                    dives.Add(new KeyValuePair<DateTime, DataRow>(start, dr));
                }
            }
        }
        Items = new List<LogbookData>();
        _rows = new List<DataRow>();
        foreach (KeyValuePair<DateTime, DataRow> d in dives.OrderByDescending(p => p.Key))
        {
            DataRow dr = d.Value;
            int type = Convert.ToInt32(dr["DiveType"]);
            LogbookData item = new LogbookData
            {
                DataImmersione = dr["DiveStart"].ToString(),
                NomeSubImmersione = dr["NomeSub"].ToString(),
                NomeSitoImmersione = dr["nome_sito"].ToString(),
                ImmagineTipoImmersione = ImmaginiTipoImmersione[type],
                TipoImmersione = TipiImmersione[type],
                IdDive = Convert.ToInt32(dr["ID"]),
                DiveType = type,
                Latitude = dr["latitudine"].ToString(),
                Longitude = dr["longitudine"].ToString()
            };
            _rows.Add(dr);
            Items.Add(item);
        }

        // The selected dive stays selected while it is still listed.
        LogbookData selected = Globals.LogbookDataSelected;
        Select(selected == null ? -1 : Items.FindIndex(i => i.IdDive == selected.IdDive && i.DiveType == selected.DiveType));
    }

    /// <summary>
    /// A click on a row of the list; -1 clears the selection.
    /// </summary>
    public void Select(int row)
    {
        for (int i = 0; i < Items.Count; i++)
            Items[i].Selected = i == row;
        if (row < 0)
        {
            Globals.LogbookDataSelected = null;
            SelectedDiveID.text = "0";
            SelectedDiveType.text = "-1";
            SelectedPuntoImmersione.text = "0";
            SelectedSubacqueo.text = "0";
            return;
        }
        LogbookData item = Items[row];
        Globals.LogbookDataSelected = item;
        SelectedDiveID.text = item.IdDive.ToString();
        SelectedDiveType.text = item.DiveType.ToString();
        SelectedPuntoImmersione.text = _rows[row]["ID_Sito"].ToString();
        SelectedSubacqueo.text = _rows[row]["ID_Subacqueo"].ToString();
        Grafico.changeSelectedDive(item.DiveType, item.IdDive);
        Grafico.SendMessage("FillDtable");
        Grafico.SendMessage("StartFillData");
    }
}
