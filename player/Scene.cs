// The host example's scene (not Unity code): the objects the scripts find or point at, their components,
// tags and active flags, the serialized fields and the events the code relies on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evbetro;
using Paroxe.SuperCalendar;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Build turns Tree into GameObjects, adds their components, wires the public fields of the
/// program's scripts by reflection, then adds the listeners below. Get and Resolve search only the
/// static objects list that Build fills, so Build has to run before any Get, as Main does before it
/// sets the port.
/// </summary>
static class Scene
{
    /// <summary>
    /// One object a line, two spaces of indent per level under its parent: "Name: Component... #tag =value - !".
    /// #tag sets the tag, =value the starting Text, Toggle (on/off) or Calendar (yyyy-MM-dd) value, "-" makes
    /// the object start inactive. Starts run in the order the objects are made: AppManager comes first, so
    /// Main.Start has loaded the preferences GraficoManager.Start reads, and "!" makes an object before it:
    /// the filter panel's Start sets the filter defaults the list uses before Main.Start closes that panel.
    /// Objects that scripts Find at Awake or at start-up are active; popups, and panels whose Awake or
    /// OnEnable needs the loaded database, start hidden.
    /// </summary>
    static readonly string[] Tree =
    {
        "AppManager: Main GameManager GUIManager TableManager Installazione",
        "UnitySerialPort: UnitySerialPort",
        "IRDAManager: IRDAManager",
        "ScrollerController: ScrollerController",
        "MainCanvas",
        "  StatusText: Text",
        "  TextDebug: Text",
        "  SelectedDiveID: Text =0",
        "  SelectedDiveType: Text =-1",
        "  SelectedPuntoImmersione: Text =0",
        "  SelectedSubacqueo: Text =0",
        "  IconaDeviceDisconnesso",
        "  IconaDeviceConnesso",
        "  IconaConnessioneKO",
        "  IconaConnessioneOK",
        "  BtnRimozioneSicura: Button -",
        "  Tab1: Button Image #tabs",
        "  Tab2: Button Image #tabs",
        "  Tab3: Button Image #tabs",
        "  SchedaLogbook: #schede",
        "    PanelLeft",
        "      DropdownDevices: Dropdown DropdownDeviceManager",
        "      PnlFiltriChiuso: -",
        "        btnApriFiltri: Button",
        "      PnlFiltriAperto: PnlFiltriApertoManager !",
        "        Calendar: Calendar =2017-01-01",
        "        Calendar2: Calendar",
        "        nomeSubacqueo: InputField",
        "        DropdownPuntoImmersione: Dropdown",
        "        FlagTipoAria: Toggle =on",
        "        FlagTipoNitrox: Toggle =on",
        "        FlagTipoApnea: Toggle =on",
        "        FlagTipoGauge: Toggle =on",
        "        btnChiudiFiltri: Button",
        "    PanelGrafico: GraficoManager",
        "      BrowserGUI: Browser",
        "      BrowserGUI_Light: Browser",
        "      BtnReset: Button -",
        "      BtnStampa: Button PrintScreen",
        "      Loader",
        "      lblProfondita: Text",
        "      lblTemperatura: Text",
        "      lblTempoImmersione: Text",
        "      PanelTempoNDL",
        "        titTempoNDL: Text",
        "        lblTempoNDL: Text",
        "      PanelPercentO2",
        "        lblPercentO2: Text",
        "      PanelProssimaSosta",
        "        lblProssimaSosta: Text",
        "      PanelProssimaSostaProfonda",
        "        lblProssimaSostaProfonda: Text",
        "      PanelDettaglioTuffo",
        "        NumeroTuffo: Text",
        "        lblVelocitaDiscesa: Text",
        "        lblVelocitaRisalita: Text",
        "        lblProfonditaMax: Text",
        "        lblDurataTuffo: Text",
        "      PanelTessuti",
        "        BrowserGUI2: Browser",
        "      ErrorePenalizzazione: -",
        "      pnlErroreAlgoritmo: -",
        "        ErrInizioImmersione",
        "        ErrDuranteImmersione",
        "    PanelBottom: PnlBottom",
        "      btnGenerale: Button #BottomNav",
        "      btnPuntoImmersione: Button #BottomNav",
        "      btnImpostazioni: Button #BottomNav",
        "      btnNote: Button #BottomNav",
        "      pnlGenerale: #BottomPanel",
        "        DataInizio: Calendar",
        "        OraInizio: Calendar",
        "        Durata: Text",
        "        ProfonditaMax: Text",
        "        TemperaturaMin: Text",
        "        If_NomeSub: InputField",
        "        txtSubacqueo: Text",
        "        BtnSelezionaSub: Button",
        "        PnlSelezionaSub: -",
        "          GrigliaSub: Table",
        "      pnlPuntoImmersione: PnlPuntoImmersione #BottomPanel -",
        "        txtPuntoImmersione: Text",
        "        BtnSelezionaSito: Button",
        "        PnlSelezionaSito: -",
        "          GrigliaSiti: Table",
        "        Map: OnlineMaps",
        "        InputFieldTempAria: InputField",
        "          Text: Text",
        "        UMTemperaturaAria: Text",
        "        DropdownMeteo: Dropdown",
        "        DropdownVisibilita: Dropdown",
        "        DropdownCorrente: Dropdown",
        "      pnlImpostazioni: #BottomPanel -",
        "        Gas_1: Text",
        "        Gas_2: Text",
        "        SafetyFactor: Text",
        "        Altitudine: Text",
        "      pnlNote: #BottomPanel -",
        "        InputNote: InputField",
        "  SchedaDevice: #schede -",
        "    BtnSincronizza: Button",
        "    BtnDataOra: Button",
        "    BtnCambiaNome: Button",
        "    BtnFormatoOra: Button",
        "    BtnImpostaUM: Button",
        "    BtnSosteProfonde: Button",
        "  SchedaPcSetup: #schede -",
        "    BtnImpostaLingua: Button",
        "    BtnImpostaUMImperiali: Button",
        "    BtnSubacquei: Button",
        "    BtnLocalita: Button",
        "    BtnSiti: Button",
        "  PanelBlockerDevice: -",
        "  PanelBkg1: -",
        "  PanelBkg2: DragPanel -",
        "  PanelBlocker: -",
        "    TextBlocker: Text BlockerManager",
        "    LoadingBar: Image",
        "  PanelConferma: -",
        "  PanelConfermaSynch: -",
        "  PanelDeviceDisconnesso: -",
        "  PanelCredits: -",
        "  PanelIstruzioniAggiornamento: -",
        "  PanelIstruzioniAvvio: -",
        "  PanelRimozioneSicura: -",
        "  PanelSincronizza: PnlSincronizzaLogbook -",
        "    LoadingBar: Image",
        "    btnPulsante: Button",
        "      Text: Text",
        "    BtnChiudiSincronizza: Button",
        "  PanelDataOra: PnlDataOra -",
        "    TextSyncDataOra: Text",
        "    btnPulsante: Button",
        "      Text: Text",
        "    BtnChiudiDataOra: Button",
        "  PanelCambiaNome: PnlCambiaNome -",
        "    if_nomeDev: InputField",
        "    if_nomeSub: InputField",
        "    BtnSalvaNomeDevice: Button SaveNomeDevice",
        "    BtnChiudiCambiaNome: Button",
        "  PanelFormatoOra: PnlFormatoOra -",
        "    ToggleFormatoOra: Toggle",
        "    BtnSalvaFormatoOra: Button SaveFormatoOra",
        "    BtnChiudiFormatoOra: Button",
        "  PanelImpostaUMDevice: PnlImpostaUMDevice -",
        "    ToggleMetriche: Toggle",
        "    ToggleImperiali: Toggle",
        "    BtnSalvaUMDevice: Button SaveUMDevice",
        "    BtnChiudiImpostaUM_Device: Button",
        "  PanelSosteProfonde: -",
        "    BtnSalvaSosteProfonde: Button SaveSosteProfonde",
        "    BtnChiudiSosteProfonde: Button",
        "  PanelImpostaUM: PnlImpostaUM -",
        "    ToggleMetriche: Toggle",
        "    ToggleImperiali: Toggle",
        "    BtnSalvaUM: Button SaveUM",
        "    BtnChiudiImpostaUM_PC: Button",
        "  PanelImpostaLingua: PnlImpostaLingua -",
        "    GrigliaLingue: Table",
        "    BtnSalvaLingua: Button SaveLingua",
        "    BtnChiudiImpostaLingua: Button",
        "  PanelListaSubacquei: -",
        "    SelectedID: Text =0",
        "    GrigliaSub: Table",
        "    BtnAggiungiSub: Button",
        "    BtnChiudiSubacquei: Button",
        "  PanelAggiungiSub: PnlAggiungiSub -",
        "    InputFieldNomeSub: InputField",
        "    InputFieldCognomeSub: InputField",
        "    InputFieldDanID: InputField",
        "    InputFieldDanPassword: InputField",
        "    BtnSalvaSub: Button SaveSub",
        "    BtnChiudiAggiungiSub: Button",
        "  PanelListaSiti: -",
        "    SelectedID: Text =0",
        "    GrigliaSiti: Table",
        "    BtnAggiungiSito: Button",
        "    BtnChiudiSiti: Button",
        "  PanelAggiungiSito: PnlAggiungiSito -",
        "    InputFieldNomeSito: InputField",
        "    InputDataLatitudine: InputField",
        "      InputDataLatitudineText: Text",
        "    InputDataLongitudine: InputField",
        "      InputDataLongitudineText: Text",
        "    BtnSalvaSito: Button SaveSito",
        "    BtnChiudiAggiungiSito: Button",
        "  PanelListaLocalita: -",
        "    SelectedID: Text =0",
        "    BtnAggiungiLoc: Button",
        "    BtnChiudiLocalita: Button",
        "  PanelAggiungiLoc: PnlAggiungiLocalita -",
        "    InputFieldNomeLocalita: InputField",
        "    BtnSalvaLocalita: Button SaveLocalita",
        "    BtnChiudiAggiungiLoc: Button",
    };

    /// <summary>
    /// Serialized fields whose object is not named as the field ("field" or "Type.field" -> object path).
    /// Every other GameObject or component field gets the object of its name (leading "_" dropped, case
    /// ignored when no exact match; one inside the script's own object first), a component field with no
    /// such object the one component of its type, and a Sprite field a placeholder sprite of its name.
    /// </summary>
    static readonly Dictionary<string, string> Fields = new Dictionary<string, string>
    {
        { "NavGenerale", "btnGenerale" },
        { "NavPuntoImmersione", "btnPuntoImmersione" },
        { "NavImpostazioni", "btnImpostazioni" },
        { "NavNote", "btnNote" },
        { "GUIManager.LoadingBar", "PanelBlocker/LoadingBar" },
        { "PanelImpostaUMImperiali", "PanelImpostaUMDevice" },
        { "PanelAggiungiLocalita", "PanelAggiungiLoc" },
        { "PnlAggiungiSubacqueo", "PanelAggiungiSub" },
        { "TableManager.PnlAggiungiSito", "PanelAggiungiSito" },
        { "InputFieldDanPass", "InputFieldDanPassword" },
        { "SelectMeteo", "DropdownMeteo" },
        { "SelectVisibilita", "DropdownVisibilita" },
        { "SelectCorrente", "DropdownCorrente" },
        { "GraficoManager.NomeSub", "If_NomeSub" },
        { "GraficoManager.NomePuntoImmersione", "txtPuntoImmersione" },
        { "GraficoManager.TemperaturaAria", "InputFieldTempAria" },
        { "GraficoManager.TestoNote", "InputNote" },
        { "PrintScreen.temperaturaAria", "InputFieldTempAria/Text" },
        { "tipoimmersione", "SelectedDiveType" },
        { "selDive", "SelectedDiveID" },
        { "velSalita", "lblVelocitaRisalita" },
        { "velDiscesa", "lblVelocitaDiscesa" },
        { "LightGraph", "BrowserGUI_Light" },
    };

    /// <summary>
    /// Every object made by Build, in Tree order. Several names repeat (LoadingBar, btnPulsante,
    /// SelectedID, GrigliaSub, Text), so when no near object decides, the earliest object in this
    /// list wins.
    /// </summary>
    static readonly List<GameObject> objects = new List<GameObject>();

    /// <summary>
    /// Fields are wired only after every object and component exists, so a field may point at an
    /// object that Tree lists later than the script's own object.
    /// </summary>
    public static void Build()
    {
        // Maps each Component type's simple name to its type, taken from the assemblies of these
        // four types; GroupBy with First keeps one type per name. A Tree token naming no such type
        // throws KeyNotFoundException at types[token].
        Dictionary<string, Type> types = new[] { typeof(GameObject), typeof(Text), typeof(Calendar), typeof(Main) }
            .SelectMany(t => t.Assembly.GetTypes()).Where(t => typeof(Component).IsAssignableFrom(t))
            .GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());
        // The ancestor chain of the current line: entry d is the latest object seen at depth d.
        List<GameObject> parents = new List<GameObject>();
        // Every component added, in order; only the program's own scripts among them get their
        // fields wired below.
        List<Component> scripts = new List<Component>();
        // Objects for lines ending in " !" are created before the loop, so they exist before
        // AppManager. They are keyed by bare name, so such names must be unique: a repeat makes
        // ToDictionary throw, and any later line with that name reuses the object.
        Dictionary<string, GameObject> first = Tree.Where(l => l.EndsWith(" !")).Select(l => l.Trim().Split(':')[0])
            .ToDictionary(name => name, name => new GameObject(name));
        foreach (string line in Tree)
        {
            // Two spaces per level. For example, the eight spaces before "Calendar: Calendar
            // =2017-01-01" give depth 4, under MainCanvas, SchedaLogbook, PanelLeft and
            // PnlFiltriAperto.
            int depth = (line.Length - line.TrimStart().Length) / 2;
            string[] parts = line.Trim().Split(':');
            GameObject go = first.ContainsKey(parts[0]) ? first[parts[0]] : new GameObject(parts[0]);
            // The parent is parents[depth - 1], so a line may be indented at most one level deeper
            // than the line before it; a bigger jump indexes past the chain and throws.
            if (depth > 0)
                go.transform.SetParent(parents[depth - 1].transform);
            // Drops the deeper entries left by the previous sibling's subtree. For example, going
            // from a depth-4 filter toggle to "    PanelGrafico" at depth 2 keeps entries 0 and 1
            // and then appends PanelGrafico.
            parents.RemoveRange(depth, parents.Count - depth);
            parents.Add(go);
            // Objects pre-made for "!" are added here at their own Tree position, so the search
            // order still follows Tree.
            objects.Add(go);
            // Only the text after the first ':' is read as tokens; a line without ':', such as
            // "MainCanvas", gets none.
            foreach (string token in parts.Length > 1 ? parts[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) : new string[0])
            {
                // Tokens apply left to right, so "=value" must come after the component it sets,
                // as in "Calendar: Calendar =2017-01-01". Only a whole "-" token deactivates, so
                // "=-1" is still a value.
                if (token == "-")
                    go.SetActive(false);
                else if (token[0] == '#')
                    go.tag = token.Substring(1);
                else if (token[0] == '=')
                    SetValue(go, token.Substring(1));
                else if (token != "!")
                    scripts.Add(go.AddComponent(types[token]));
            }
        }
        // Engine components such as Text or Button keep their own fields; only the program's
        // scripts are wired, and only their public instance fields.
        foreach (Component script in scripts.Where(s => s.GetType().Assembly == typeof(Main).Assembly))
        {
            foreach (FieldInfo field in script.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                // Each Sprite field gets a new sprite named after the field.
                if (field.FieldType == typeof(Sprite))
                    field.SetValue(script, new Sprite(field.Name));
                else if (field.FieldType == typeof(Sprite[]))
                {
                    // The script's own array is filled in place, so its length comes from the
                    // field initializer. ScrollerController's four-slot array becomes
                    // ImmaginiTipoImmersione0 to ImmaginiTipoImmersione3; a null array would throw
                    // at Length.
                    Sprite[] sprites = (Sprite[])field.GetValue(script);
                    for (int i = 0; i < sprites.Length; i++)
                        sprites[i] = new Sprite(field.Name + i);
                }
                else if (field.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(field.FieldType))
                {
                    // When nothing is found, the field is still set to null, replacing any
                    // initializer value, and Build goes on after reporting it.
                    object value = Resolve(script, field);
                    if (value == null)
                        Console.Error.WriteLine("scene: nothing for " + script.GetType().Name + "." + field.Name);
                    field.SetValue(script, value);
                }
            }
        }
        // An InputField shows its text in its child Text.
        foreach (InputField input in objects.Select(o => o.GetComponent<InputField>()).Where(i => i != null))
            input.textComponent = objects.Where(o => o.transform.parent == input.transform).Select(o => o.GetComponent<Text>()).FirstOrDefault(t => t != null);

        // The DropdownDeviceManager is looked up again with Get on every change instead of being
        // captured once.
        Get("PanelLeft/DropdownDevices").GetComponent<Dropdown>().onValueChanged.AddListener(
            i => Get("PanelLeft/DropdownDevices").GetComponent<DropdownDeviceManager>().DropdownDevicesValueChanged());
        // The filter panel's two calendars report to separate handlers: Calendar to
        // OnCalendarDateChanged and Calendar2 to OnCalendarDateChanged2.
        PnlFiltriApertoManager filtri = Get("PnlFiltriAperto").GetComponent<PnlFiltriApertoManager>();
        Get("PnlFiltriAperto/Calendar").GetComponent<Calendar>().DateChanged.AddListener(filtri.OnCalendarDateChanged);
        Get("PnlFiltriAperto/Calendar2").GetComponent<Calendar>().DateChanged.AddListener(filtri.OnCalendarDateChanged2);
        // PanelBottom's DataInizio and OraInizio calendars send their changes to the matching
        // PnlBottom handlers.
        PnlBottom bottom = Get("PanelBottom").GetComponent<PnlBottom>();
        Get("DataInizio").GetComponent<Calendar>().DateChanged.AddListener(bottom.OnCalendarDataInizioChanged);
        Get("OraInizio").GetComponent<Calendar>().DateChanged.AddListener(bottom.OnCalendarOraInizioChanged);
    }

    /// <summary>
    /// The object at that path ("Name" or "Parent/Child"), active or not; one inside near first.
    /// </summary>
    public static GameObject Get(string path, GameObject near = null)
    {
        // Matching is done on whole path segments because "/" is put before both sides. Without
        // it, Get("Text") would also match "InputDataLatitudineText".
        List<GameObject> found = objects.Where(o => ("/" + PathOf(o)).EndsWith("/" + path)).ToList();
        // A case-insensitive match is tried only when no exact match exists, so an exact name
        // always wins over one that differs only in case.
        if (found.Count == 0)
            found = objects.Where(o => ("/" + PathOf(o)).EndsWith("/" + path, StringComparison.OrdinalIgnoreCase)).ToList();
        // Prefers a match at or under near's path. With near
        // "MainCanvas/SchedaLogbook/PanelBottom", "GrigliaSub" gives the one under pnlGenerale
        // rather than the one in PanelListaSubacquei. The trailing "/" stops near "SchedaDevice"
        // from also covering a sibling named "SchedaDeviceX".
        return found.FirstOrDefault(o => near != null && (PathOf(o) + "/").StartsWith(PathOf(near) + "/")) ?? found.FirstOrDefault();
    }

    static string PathOf(GameObject go)
    {
        // Builds the full slash-joined path by recursion, for example
        // "MainCanvas/PanelBlocker/LoadingBar".
        return go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;
    }

    static object Resolve(Component script, FieldInfo field)
    {
        string path;
        // The path is looked up in order: first "Type.field", then the bare field name, then the
        // field name without leading underscores. For example, GUIManager.LoadingBar becomes
        // "PanelBlocker/LoadingBar" and PrintScreen.temperaturaAria becomes
        // "InputFieldTempAria/Text".
        if (!Fields.TryGetValue(script.GetType().Name + "." + field.Name, out path) && !Fields.TryGetValue(field.Name, out path))
            path = field.Name.TrimStart('_');
        // Searches near the script's own object, so an object inside its panel wins over a
        // same-named one elsewhere.
        GameObject go = Get(path, script.gameObject);
        // A GameObject field gets the found object or null; it never falls back to a search by
        // type.
        if (field.FieldType == typeof(GameObject))
            return go;
        // When an object is found by name, its GetComponent result is returned even if it is null,
        // and the type search below is skipped.
        if (go != null)
            return go.GetComponent(field.FieldType);
        // The type search is used only when no object matches the path. Exactly one such component
        // in the scene is returned, none gives null, and two or more make SingleOrDefault throw.
        // ScrollerController.Filtri finds no "/Filtri" path, so it gets the one
        // PnlFiltriApertoManager.
        return objects.Select(o => o.GetComponent(field.FieldType)).SingleOrDefault(c => c != null);
    }

    /// <summary>
    /// Chooses the component by precedence: Toggle, then Calendar, then Text. An object with none
    /// of the three makes the Text branch throw NullReferenceException.
    /// </summary>
    static void SetValue(GameObject go, string value)
    {
        // For a Toggle, only "on" turns it on and any other value turns it off. A Calendar value
        // must be yyyy-MM-dd, or ParseExact throws.
        if (go.GetComponent<Toggle>() != null)
            go.GetComponent<Toggle>().isOn = value == "on";
        else if (go.GetComponent<Calendar>() != null)
            go.GetComponent<Calendar>().DateTime = DateTime.ParseExact(value, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
        else
            go.GetComponent<Text>().text = value;
    }
}
