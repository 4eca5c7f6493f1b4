// Stand-in for the LORMETRO Table Pro store asset (LORMETRO.Widgets.Table): keeps columns and rows, draws nothing; a cell click reaches the selection callback.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LORMETRO.Widgets.Table
{
    public class Table : MonoBehaviour
    {
        public List<Column> columns = new List<Column>();
        public DatumList data = new DatumList();
        public int selectedRow = -1;
        public int selectedColumn = -1;
        private Action<Datum, Column> _onSelected;

        public void ResetTable()
        {
            columns.Clear();
            data.Clear();
            selectedRow = -1;
            selectedColumn = -1;
        }

        public Column AddTextColumn(string header, string tooltip = null, int minWidth = -1, int maxWidth = -1)
        {
            Column column = new Column { header = header, idx = columns.Count };
            columns.Add(column);
            return column;
        }

        public Column AddImageColumn(string header, string tooltip, int imageWidth, int imageHeight)
        {
            return AddTextColumn(header);
        }

        /// <summary>The sprites are drawn for image cells; nothing is drawn here.</summary>
        public void Initialize(Action<Datum, Column> onSelected, Dictionary<string, Sprite> sprites = null, bool flag = false, object extra = null)
        {
            _onSelected = onSelected;
        }

        public void StartRenderEngine()
        {
        }

        public void DirtyLater()
        {
        }

        /// <summary>Marks a cell as selected without calling the selection callback.</summary>
        public void SetSelected(int column, int row, bool scrollTo)
        {
            selectedColumn = column;
            selectedRow = row;
        }

        /// <summary>Host-facing: the user clicks a cell (row of data, column index).</summary>
        public void ClickCell(int row, int column)
        {
            SetSelected(column, row, false);
            _onSelected(data[row], columns[column]);
        }

        public void reset()
        {
            ResetTable();
        }

        public Column addTextColumn(string header, string tooltip, int minWidth, int maxWidth)
        {
            return AddTextColumn(header, tooltip, minWidth, maxWidth);
        }

        public void initialize(Action<Datum, Column> onSelected, Dictionary<string, Sprite> sprites, bool flag, object extra)
        {
            Initialize(onSelected, sprites, flag, extra);
        }

        public void startRenderEngine()
        {
            StartRenderEngine();
        }
    }

    public class Column
    {
        public enum HorAlignment
        {
            LEFT,
            CENTER
        }

        public HorAlignment horAlignment;
        public int idx;
        public string header;

        public override string ToString()
        {
            return header;
        }
    }

    public class Datum
    {
        public string uid;
        /// <summary>One text per cell; an image cell holds its sprite's key.</summary>
        public List<string> elements = new List<string>();

        public static Datum Body(string uid)
        {
            return new Datum { uid = uid };
        }

        public override string ToString()
        {
            return string.Join(" | ", elements);
        }
    }

    public class DatumList : List<Datum>
    {
        public void Add(Datum datum, bool flag)
        {
            Add(datum);
        }
    }
}
