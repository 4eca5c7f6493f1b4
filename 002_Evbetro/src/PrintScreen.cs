/*
 * Builds a PDF report for the selected dive and opens it. print() picks the units, creates the pdf
 * and img folders, sets the file paths, stretches the LightGraph panel to fill its anchors, then
 * starts the CreatePDF coroutine. CreatePDF reads the dive, site and condition rows from
 * Globals.Db and lays out a logo, title, summary table and notes. It then captures part of the
 * screen as grafico.jpg, adds it to the page, writes the file and opens it. NascondiGraficoChiaro
 * restores the panel from the offsets saved in Start, so Start must have run before print.
 */
using UnityEngine;
using UnityEngine.UI;
using Evbetro;
using Dalsavex.Data;
using Paroxe.SuperCalendar;
using I2.Loc;
using ZenFulcrum.EmbeddedBrowser;
using sharpPDF;
using sharpPDF.Enumerators;
using System.Collections;
using System.IO;
using System;

public class PrintScreen : MonoBehaviour
{
	/// <summary>
	/// Its Calendar component supplies the dive start time printed in the table header.
	/// </summary>
	public GameObject dataInizio;
	public GameObject durata;
	public GameObject profonditamax;
	public GameObject temperaturamin;
    public GameObject temperaturaAria;
	/// <summary>
	/// Text holding the dive type code: "-1" prints nothing, "2" and "3" pick the FreeDive and
	/// GaugeDive tables, and any other code picks ScubaDive.
	/// </summary>
	public GameObject tipoimmersione;
	/// <summary>
	/// Text holding the dive ID that is appended to every per-dive query.
	/// </summary>
	public GameObject selDive;
	public GameObject velSalita;
	public GameObject velDiscesa;
	public WWW w;
	public WWW wlogo;
	public GameObject LightGraph;
    private Browser _panelBrowser;
    private string _filePath;
    private string _imgPath;
    private string _logoPath;
    private DateTime _dataInizio;
    /// <summary>
    /// RectTransform offsets captured in Start and put back by NascondiGraficoChiaro after the
    /// graph was stretched for capture.
    /// </summary>
    private Vector2 offsetMax;
    private Vector2 offsetMin;
    /// <summary>
    /// Unit suffixes: Start sets the metric ones, and print() recomputes them on every call.
    /// </summary>
    private string _umDistanza;
    private string _umTemperatura;

    void Start()
    {
        _panelBrowser = LightGraph.GetComponent<Browser>();
        offsetMax = LightGraph.GetComponent<RectTransform>().offsetMax;
        offsetMin = LightGraph.GetComponent<RectTransform>().offsetMin;
        _umDistanza = " m";
        _umTemperatura = " °C";
    }

    public void print()
    {
        // Units follow the current setting on every print: imperial when mnUM is 1, else metric.
        bool imperial = Globals.ApplicationPreference.mnUM == (int)Evbetro.Data.UmSystemType.ImperialSystem;
        _umDistanza = imperial ? " ft" : " m";
        _umTemperatura = imperial ? " °F" : " °C";
        // Both folders are created only when missing, before any file path inside them is used.
        if (!Directory.Exists (Path.Combine (Globals.LocalFolder, "pdf"))) {
			Directory.CreateDirectory (Path.Combine (Globals.LocalFolder, "pdf"));
		}
		if (!Directory.Exists (Path.Combine (Globals.LocalFolder, "img"))) {
			Directory.CreateDirectory (Path.Combine (Globals.LocalFolder, "img"));
		}

		// The PDF gets the name immersione_ plus a non-negative random int, for example
		// immersione_12345.pdf, under LocalFolder/pdf/.
		System.Random rnd = new System.Random (DateTime.Now.Millisecond);
        _filePath = Path.Combine (Globals.LocalFolder + "pdf/", "immersione_" + rnd.Next() + ".pdf");
        // grafico.jpg is a fixed name, so each print overwrites the previous capture.
        _imgPath = Path.Combine(Globals.LocalFolder + "img/", "grafico.jpg");
        _logoPath = Path.Combine(GetStreamingAssetsPath(), "Evbetro.jpg");

        w = new WWW("file:///" + _imgPath); //Prende l'immagine del grafico
        wlogo = new WWW ("file:///" + _logoPath);

        // Zero offsets make the panel's rect match its anchors, so the graph fills that area for
        // the screen capture taken later in CreatePDF.
        LightGraph.GetComponent<RectTransform>().offsetMin = new Vector2(0, 0);
        LightGraph.GetComponent<RectTransform>().offsetMax = new Vector2(0, 0);

        // Runs as a coroutine so it can wait out frames and the image additions.
        StartCoroutine (CreatePDF ());
		
	}

	public IEnumerator CreatePDF(){

		float tempAria = 0f;
        
        // This wait comes after print() stretched the graph and before any row is read or the
        // screen is captured.
        yield return new WaitForSeconds (0.3f);
		string divetype=string.Empty;
		// For "-1" the coroutine ends here: the graph is restored and no PDF is written.
		if (tipoimmersione.GetComponent<Text> ().text == "-1") {
            NascondiGraficoChiaro();
            yield return null;
		} else {

            Globals.Db.Open();
            DataRow dr;
            // The table choice matches getDiveDbTable, and only the ScubaDive query selects the
            // mix columns that types 0 and 1 use later.
            switch (tipoimmersione.GetComponent<Text>().text)
            {
                case "2": dr = Globals.Db.GetDataRow("SELECT Weather, AirTemperature, Current, Visibility, Note, ID_Subacqueo, NomeSub FROM FreeDive WHERE ID = " + selDive.GetComponent<Text>().text); break;
                case "3": dr = Globals.Db.GetDataRow("SELECT Weather, AirTemperature, Current, Visibility, Note, ID_Subacqueo, NomeSub FROM GaugeDive WHERE ID = " + selDive.GetComponent<Text>().text); break;
                default: dr = Globals.Db.GetDataRow("SELECT Weather, AirTemperature, Current, Visibility, Note, ID_Subacqueo, NomeSub, MixPercOssigenoSerialize, MixPPO2MaxSerialize FROM ScubaDive WHERE ID = " + selDive.GetComponent<Text>().text); break;
            }
            Globals.Db.Close();
		    

			_dataInizio = dataInizio.GetComponent<Calendar> ().DateTime;

			string nomesito = string.Empty;
			string nomelocalita = string.Empty;

			// The site name is looked up only when the SelectedDiveID text parses to a non-zero
			// number, and that text must be an integer or int.Parse throws.
			if (int.Parse (GameObject.Find ("SelectedDiveID").GetComponent<Text> ().text) != 0) {
				
				try {
					Globals.Db.Open ();
					DataRow drsito, drDive;
					// The inner finally closes the database even when a query throws.
					try
					{
						drDive = Globals.Db.GetDataRow ("SELECT ID_Sito FROM " + getDiveDbTable (tipoimmersione.GetComponent<Text> ().text) + " WHERE ID = " + selDive.GetComponent<Text> ().text);
						drsito = Globals.Db.GetDataRow ("SELECT nome_sito, ID_Localita FROM Siti WHERE ID = " + drDive ["ID_Sito"].ToString ());
					}
					finally
					{
						Globals.Db.Close ();
					}

					// With no site row, the site header cell stays empty.
					if (drsito != null) {
						nomesito = drsito ["nome_sito"].ToString ();
					}
				} catch (Exception e) {
					throw;
				}
			}
			//preparo il PDF
			pdfDocument myDoc = new pdfDocument ("Stampa immersione", "Evbetro sub", false);
			pdfPage myFirstPage = myDoc.addPage (1556, 1100);

			//attacco loghi
			yield return StartCoroutine (myFirstPage.newAddImage(wlogo.url, 40, 1410));
			myFirstPage.addText ("DIVING REPORT", 580, 1410, predefinedFont.csHelvetivaBoldOblique, 40, new pdfColor ("4681c7"));

			try {
				// With no dive row the table and notes are left out, but the logo, title and graph
				// are still written.
				if (dr != null) {

					// The language column is CurrentLanguage up to its first space, so "Xx Yy"
					// gives "Xx". A name with no space makes IndexOf return -1, and Substring then
					// throws.
					string lang = LocalizationManager.CurrentLanguage.Substring(0, LocalizationManager.CurrentLanguage.IndexOf (" "));
					Globals.Db.Open ();
					DataRow drMeteo, drCorrente, drVisibilita;
					try
					{
						// Each condition table has one column per language, and the dive row's
						// Weather, Current and Visibility IDs pick the rows.
						drMeteo = Globals.Db.GetDataRow ("SELECT " + lang + " FROM WeatherCondition WHERE ID = " + dr ["Weather"].ToString ());
						drCorrente = Globals.Db.GetDataRow ("SELECT " + lang + " FROM CurrentCondition WHERE ID = " + dr ["Current"].ToString ());
						drVisibilita = Globals.Db.GetDataRow ("SELECT " + lang + " FROM VisibilityCondition WHERE ID = " + dr ["Visibility"].ToString ());
					}
					finally
					{
						Globals.Db.Close ();
					}

					//PREPARO LA TABELLINA RIEPILOGO
					pdfTable myTable = new pdfTable ();
					myTable.borderSize = 1;
					myTable.borderColor = new pdfColor("4681c7");
					myTable.tableHeader.addColumn (new pdfTableColumn (getDiveType (tipoimmersione.GetComponent<Text> ().text), predefinedAlignment.csLeft, 250));
					myTable.tableHeader.addColumn (new pdfTableColumn (nomelocalita, predefinedAlignment.csLeft, 250));
					myTable.tableHeader.addColumn (new pdfTableColumn (nomesito, predefinedAlignment.csLeft, 250));
					// Day 5, month 3, hour 9 and minute 7 give 05/03/, then the year, then 09:07.
					myTable.tableHeader.addColumn (new pdfTableColumn (_dataInizio.Day.ToString("00") + "/" + _dataInizio.Month.ToString("00") + "/" + _dataInizio.Year + " " + _dataInizio.Hour.ToString("00") + ":" + _dataInizio.Minute.ToString("00"), predefinedAlignment.csLeft, 250));

					//ARIA RIGA 1
					pdfTableRow aria = myTable.createRow ();
					aria [0].columnValue = ScriptLocalization.Get("LblProfonditaMaxTuffo");
					aria [0].columnAlign = predefinedAlignment.csRight;		
					aria [1].columnValue = profonditamax.GetComponent<Text> ().text;	
					aria [2].columnValue = ScriptLocalization.Get("PrintDurataTotale");
					aria [2].columnAlign = predefinedAlignment.csRight;
					aria [3].columnValue = durata.GetComponent<Text> ().text;	
					myTable.addRow (aria);

					//ACQUA RIGA 2
					pdfTableRow acqua1 = myTable.createRow ();
					acqua1 [0].columnValue = ScriptLocalization.Get("GeneraleTemperaturaMinima");
					acqua1 [0].columnAlign = predefinedAlignment.csRight;		
					acqua1 [1].columnValue = temperaturamin.GetComponent<Text> ().text;
					myTable.addRow (acqua1);

					//ACQUA RIGA 3
					pdfTableRow acqua2 = myTable.createRow ();
					acqua2 [0].columnValue = ScriptLocalization.Get("GeneraleSubacqueo");
					acqua2 [0].columnAlign = predefinedAlignment.csRight;		
					acqua2 [1].columnValue = dr ["NomeSub"].ToString();	
					myTable.addRow (acqua2);

					//ARIA RIGA 4
					pdfTableRow meteo = myTable.createRow ();
					meteo [0].columnValue = ScriptLocalization.Get("SitoTemperaturaAria");
					meteo [0].columnAlign = predefinedAlignment.csRight;
					meteo [1].columnValue = string.Empty;
					// A dot is turned into the culture's decimal separator before parsing, so "18.5"
					// parses to 18.5 under any culture. A value of 0 or below leaves the cell empty.
					if (float.TryParse (temperaturaAria.GetComponent<Text> ().text.Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), out tempAria))
					{
						if (tempAria > 0)
						{
							meteo[1].columnValue = tempAria.ToString("N1") + _umTemperatura;
						}
					}
					meteo [2].columnValue = ScriptLocalization.Get("SitoMeteo");
					meteo [2].columnAlign = predefinedAlignment.csRight;
					meteo [3].columnValue = drMeteo [lang].ToString ();
					myTable.addRow (meteo);

					//ACQUA RIGA 5
					pdfTableRow visab = myTable.createRow ();
					visab [0].columnValue = ScriptLocalization.Get("SitoVisibilita");
					visab [0].columnAlign = predefinedAlignment.csRight;
					visab [1].columnValue = drVisibilita [lang].ToString ();
					visab [2].columnValue = ScriptLocalization.Get("SitoCorrente");
					visab [2].columnAlign = predefinedAlignment.csRight;
					visab [3].columnValue = drCorrente [lang].ToString ();
					myTable.addRow (visab);

                    // Types 0 and 1 add one mix row. Each serialized field is split on ';' and
                    // needs at least two entries: "32;50" with "1.4;1.6" gives "32% / 1.4" and
                    // "50% / 1.6".
                    if (
                        (tipoimmersione.GetComponent<Text>().text == "0")||
                        (tipoimmersione.GetComponent<Text>().text == "1")
                    ){
                        string[] mixperc = dr["MixPercOssigenoSerialize"].ToString().Split(';');
                        string[] mixppO2Max = dr["MixPPO2MaxSerialize"].ToString().Split(';');

                        pdfTableRow Mix1row = myTable.createRow();
                        Mix1row[0].columnValue = "Mix 1 %o2/PPO2";
                        Mix1row[0].columnAlign = predefinedAlignment.csRight;
                        Mix1row[1].columnValue = mixperc[0] + "% / " + mixppO2Max[0];
                        Mix1row[2].columnValue = "Mix 2 %o2/PPO2";
                        Mix1row[2].columnAlign = predefinedAlignment.csRight;
                        Mix1row[3].columnValue = mixperc[1] + "% / " + mixppO2Max[1];
                        myTable.addRow(Mix1row);
                    }

                    // define some styles
                    myTable.tableHeaderStyle = new pdfTableRowStyle (predefinedFont.csHelvetivaBoldOblique, 22, new pdfColor (predefinedColor.csWhite), new pdfColor ("4681c7"));
					myTable.rowStyle = new pdfTableRowStyle (predefinedFont.csHelvetica, 18, new pdfColor (predefinedColor.csBlack), new pdfColor (predefinedColor.csWhite));
					myTable.cellpadding = 12;
					// The table is placed at (40, 800), with the notes label at y 430 and the note
					// text at y 400.
					myFirstPage.addTable (myTable, 40, 800);
					myFirstPage.addText (ScriptLocalization.Get("BottomNavNote"), 40, 430, predefinedFont.csHelveticaBold, 18, new pdfColor (predefinedColor.csBlack));
					myFirstPage.addText (dr ["Note"].ToString(), 40, 400, predefinedFont.csHelvetica, 18, new pdfColor (predefinedColor.csBlack));
				}
			} catch (Exception e) {
				throw;
			}
			// ReadPixels reads the frame just rendered, so the capture waits for the end of the
			// frame, after the stretched graph has been drawn.
			yield return new WaitForEndOfFrame ();

			try{
				
				// The capture skips 305 px on the left, right and bottom and 60 px at the top (365
				// − 305). On a 1920×1080 screen it is 1310×715.
				Texture2D tmpTexture = new Texture2D (Screen.width - 610, Screen.height - 365, TextureFormat.RGB24, false, true);
				tmpTexture.ReadPixels(new UnityEngine.Rect(305, 305, Screen.width-610, Screen.height-365), 0, 0);
				tmpTexture.Apply();

				// Scales to at most 1000 wide and 520 high, keeping the aspect ratio with integer
				// division: 1310×715 becomes 1000×545, then 954×520.
				if (tmpTexture.width>1000)
				{
					TextureScale.Bilinear(tmpTexture, 1000, (tmpTexture.height * 1000/tmpTexture.width));
					if (tmpTexture.height>520)
					{
						TextureScale.Bilinear(tmpTexture, (tmpTexture.width * 520/tmpTexture.height), 520);
					}
				}
				else if (tmpTexture.height>520)
				{
					TextureScale.Bilinear(tmpTexture, (tmpTexture.width * 520/tmpTexture.height), 520);
				}

				Debug.Log ("Dimensione texture: " + tmpTexture.width + " x " + tmpTexture.height);

				//metto grafico a fianco del PDF
				byte[] bytes = tmpTexture.EncodeToJPG (100);
				File.WriteAllBytes (_imgPath, bytes);
				Destroy (tmpTexture);
				
			}catch(Exception e){
				Debug.Log("CREAZIONE TEXTURE");
				throw;
			}
            // w.url points at the grafico.jpg written just above, so the page gets the fresh
            // capture.
            yield return StartCoroutine(myFirstPage.newAddImage(w.url, 40, 850));
            // The file is written, the status shows OK!, and the OS is asked to open the PDF with
            // its default program.
            myDoc.createPDF (_filePath);
			GameObject.Find ("StatusText").GetComponent<Text>().text= "OK!";
			System.Diagnostics.Process.Start(_filePath);
			// One frame passes before the graph panel is restored.
			yield return null;
            NascondiGraficoChiaro();
		}
	}

	/// <summary>
	/// Maps the type code to a label, and "0" or any unknown code gives Air.
	/// </summary>
	private string getDiveType(string n_tipo){

        string tipo = string.Empty;
		switch (n_tipo) {
            case "1": tipo = "Nitrox"; break;
            case "2": tipo = "Free dive"; break;
            case "3": tipo = "Gauge"; break;
            default: tipo = "Air"; break;
		}
		return tipo;
	}

	/// <summary>
	/// Same mapping as the switch in CreatePDF: "2" gives FreeDive, "3" gives GaugeDive and
	/// anything else gives ScubaDive.
	/// </summary>
	private string getDiveDbTable(string n_tipo){

        string tipo;
        switch (n_tipo) {
            case "2": tipo = "FreeDive"; break;
            case "3": tipo = "GaugeDive"; break;
            default: tipo = "ScubaDive"; break;
        }

        return tipo;
    }

    private string GetStreamingAssetsPath()
    {
        return Application.streamingAssetsPath;
    }

    /// <summary>
    /// Puts back the offsets saved in Start, undoing the stretch made by print().
    /// </summary>
    private void NascondiGraficoChiaro()
    {
        LightGraph.GetComponent<RectTransform>().offsetMax = offsetMax;
        LightGraph.GetComponent<RectTransform>().offsetMin = offsetMin;
    }
}
