using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using MELTALIX.Enhancer.XMLParser;

namespace MELTALIX.Enhancer.Shapes
{
	public class ActiveCellsBuilder
	{
		private string _decodedActiveCells = string.Empty;
		private List<Rect> _rects = new();
		private List<Shape> _shapes = new();

		private System.Drawing.Size _layout;
		private Rect _displayRect;
		private Color _displayColor;

		/// <summary>
		/// Sets the cell motion information.
		/// </summary>
		/// <param name="value">The cell motion information to set. This includes the encoded active cells and the layout.</param> 
		public MetaDataCellMotion CellMotion { set {
				if (value != null) {
					_decodedActiveCells = DecodeActiveCells(value.ActiveCells);
					_layout = value.Layout;
				}
			}
		}

		/// <summary>
		/// Sets the display color for the cells.
		/// </summary>
		public Color DisplayColor { set => _displayColor = value; }

		/// <summary>
		/// Sets the display rectangle.
		/// </summary>
		public Rect DisplayRect { set => _displayRect = value; }

		/// <summary>
		/// Gets the list of shapes.
		/// </summary>
		public List<Shape> Shapes => new(_shapes);

		/// <summary>
		/// Builds the rectangles that represent the active cells.
		/// </summary>
		/// <returns>True if the rectangles are built successfully, otherwise false.</returns>
		public bool Build()
		{
			_rects.Clear();

			if (string.IsNullOrEmpty(_decodedActiveCells))
			{
				return false;
			}

			_rects.AddRange(BuildRects());

			return true;
		}

		/// <summary>
		/// Builds the shapes that represent the active cells.
		/// </summary>
		public void BuildShapes()
		{
			List<Path> shapes = new();

			foreach (Rect rect in _rects)
			{
				shapes.Add(new Path() { Data = new RectangleGeometry(rect), Fill = new SolidColorBrush(_displayColor), Opacity = 0.4 });
			}

			_shapes.Clear();
			_shapes.AddRange(shapes);
		}

		/// <summary>
		/// Builds the rectangles that represent the active cells.
		/// </summary>
		/// <returns>A list of rectangles that represent the active cells.</returns>
		private List<Rect> BuildRects()
		{
			if (string.IsNullOrEmpty(_decodedActiveCells))
			{
				return new List<Rect>();
			}

			if (_layout.Width <= 0 || _layout.Height <= 0)
			{
				return new List<Rect>();
			}

			List<Rect> rects = new();
			byte[] byteMask = new byte[] { 0x80, 0x40, 0x20, 0x10, 0x8, 0x4, 0x2, 0x1 };

			double cellSizeX = _displayRect.Width / _layout.Width;
			double cellSizeY = _displayRect.Height / _layout.Height;

			for (int i = 0; i < _decodedActiveCells.Length * 8; i++)
			{
				if ((_decodedActiveCells[i / 8] & byteMask[i % 8]) != 0)
				{
					rects.Add(new Rect(
						(i % _layout.Width) * cellSizeX + _displayRect.X,
						(i / _layout.Width) * cellSizeY + _displayRect.Y,
						cellSizeX,
						cellSizeY
					));
				}
			}

			return rects;
		}
		
		/// <summary>
		/// Decodes the encoded active cells string.
		/// </summary>
		/// <param name="encodedActiveCells">The encoded active cells string.</param>
		/// <returns>The decoded active cells string.</returns>
		private static string DecodeActiveCells(string encodedActiveCells)
		{
			if (string.IsNullOrEmpty(encodedActiveCells))
			{
				return string.Empty;
			}

			byte[] decodedBytes = Convert.FromBase64String(encodedActiveCells);

			string decodedString = string.Empty;
			for (int i = 0; i < decodedBytes.Length; i++)
			{
				int repeatTimes = decodedBytes[i];

				if (repeatTimes >= 128)
				{
					if (i + 1 >= decodedBytes.Length)
					{
						break;
					}

					repeatTimes = 256 - repeatTimes;
					for (int k = 0; k <= repeatTimes; k++)
					{
						decodedString += ((char)decodedBytes[i + 1]).ToString();
					}
					i += 1;
				}
				else
				{
					int k;
					for (k = 0; k <= repeatTimes && 1 + i + k < decodedBytes.Length; k++)
					{
						decodedString += ((char)decodedBytes[1 + i + k]).ToString();
					}
					i += k;
				}
			}

			return decodedString;
		}
	}
}
