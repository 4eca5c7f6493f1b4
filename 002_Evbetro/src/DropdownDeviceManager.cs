/*
 * Fills a Unity Dropdown with every device in the Device table, labelled by name and model. When
 * the choice changes, it makes the chosen device the connected one, refreshes the three dive lists
 * and reloads the scroller. The DataTable loaded in FillDropdownDevices is kept and mapped back by
 * option index, so the fill must run before the change handler.
 */
using UnityEngine;
using UnityEngine.UI;
using Evbetro;
using Evbetro.Data;
using Dalsavex.Data;

public class DropdownDeviceManager : MonoBehaviour
{

    private GameObject _dropdownDevices;
    private DataTable _dtDevices;

    // Use this for initialization
    void Start()
    {

    }

    void Awake()
    {
        // The object is found by its hierarchy path once, in Awake, and must exist under
        // PanelLeft.
        _dropdownDevices = GameObject.Find("PanelLeft/DropdownDevices");
    }

    public void FillDropdownDevices()
    {
        string strModelType = string.Empty;

        Globals.Db.Open();
        _dtDevices = Globals.Db.GetDataTable("SELECT ID, name as dev, serial_number, model_type FROM Device ORDER BY name");
        Globals.Db.Close();

        Dropdown dropdown = _dropdownDevices.GetComponent<Dropdown>();
        dropdown.options.Clear();

        foreach (DataRow row in _dtDevices.Rows)
        {
            // Model type 1 or 2 gets a label; any other value leaves the label empty, giving text
            // like "name - ".
            switch (row["model_type"].ToString())
            {
                case "1":
                    strModelType = "CARTESIO";
                    break;
                case "2":
                    strModelType = "GOA";
                    break;
                default:
                    strModelType = string.Empty;
                    break;
            }
            dropdown.options.Add(new Dropdown.OptionData() { text = row["dev"].ToString() + " - " + strModelType });
        }

        // Stepping the value to 1 and then back to 0 makes it actually change. The list ends on
        // the first device.
        dropdown.value = 1;
        dropdown.value = 0;
    }

    public void DropdownDevicesValueChanged()
    {
        int item = _dropdownDevices.GetComponent<Dropdown>().value;

        // The option index equals the row index, because options are added in row order. int.Parse
        // throws on a non-numeric model_type.
        Globals.ConnectedDevice = Device.GetBySerialNumber(Globals.Db, _dtDevices[item]["serial_number"].ToString(), int.Parse(_dtDevices[item]["model_type"].ToString()));

        if (Globals.ConnectedDevice != null)
        { 
            FreeDive.fillFreeDive();
            GaugeDive.fillGaugeDive();
            ScubaDive.fillScubaDive();
        }

        // The logbook selection is cleared even when no device was found.
        Globals.LogbookDataSelected = null;

        GameObject.Find("ScrollerController").GetComponent<ScrollerController>().Reload();
    }
}
