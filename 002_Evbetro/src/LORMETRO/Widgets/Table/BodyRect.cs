/*
 * Watches a table body's RectTransform and asks the owning Table to lay itself out later when the
 * body's width changes; Init must supply both before resizing happens.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace LORMETRO.Widgets.Table
{
	public class BodyRect : UIBehaviour
	{
		private Table _table;
		private RectTransform _rt;
		public bool isMeasured;
		public float lastWidth;

		public Table table
		{
			get { return _table; }
		}

		public RectTransform rt
		{
			get { return _rt; }
		}

		public void Init(Table t, RectTransform rt)
		{
			_table = t;
			_rt = rt;
		}

		protected override void OnRectTransformDimensionsChange()
		{
			// Only width changes, or the first measurement, mark the table dirty.
			if (!isMeasured || lastWidth != rt.rect.width)
			{
				lastWidth = rt.rect.width;
				base.OnRectTransformDimensionsChange();
				table.DirtyLater();
			}
			isMeasured = true;
		}
	}
}
