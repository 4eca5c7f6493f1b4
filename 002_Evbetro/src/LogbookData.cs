/*
 * Holds one logbook row's display data and selection state. Setting Selected to a different value
 * calls selectedChanged with the new value. Setting it to the same value, or having no delegate,
 * does nothing.
 */
using UnityEngine;

public class LogbookData
{
  public SelectedChangedDelegate selectedChanged;
  public string DataImmersione;
  public string NomeSubImmersione;
  public string NomeSitoImmersione;
  public Sprite ImmagineTipoImmersione;
  public string TipoImmersione;
  public int IdDive;
  public int DiveType;
  public string Latitude;
  public string Longitude;
  private bool _selected;
  private int _idDive;

  public bool Selected
  {
    get
    {
      return this._selected;
    }
    set
    {
      if (this._selected == value)
        return;
      this._selected = value;
      if (this.selectedChanged == null)
        return;
      this.selectedChanged(this._selected);
    }
  }

  /// <summary>
  /// Reads and writes only _idDive, never the public IdDive field.
  /// </summary>
  public int IDDive
  {
    get
    {
      return this._idDive;
    }
    set
    {
      this._idDive = value;
    }
  }
}
