/*
 * Holds an editable axis array alongside its stock counterpart and exposes two grid commands.
 * Interpolate rewrites the entries between the leftmost and rightmost selected columns along a
 * straight line. Reset copies each stock OriginalValue back, index by index. Both commands are
 * created on first access and then reused.
 */
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using Telerik.Windows.Controls;
using MidaRo.Business.Data.Measurement;
using MidaRo.Infrastructure;

namespace MidaRo.FrontEnd.TuneEditor
{
	public class EditAxisRowViewModel
	{
		private readonly ConvertedValue[] stockAxis;
		private readonly ConvertedValue[] axis;

		private RelayCommand<IList<GridViewCellInfo>> interpolateCommand;
		private RelayCommand resetCommand;

		public EditAxisRowViewModel(ConvertedValue[] stockAxis, ConvertedValue[] axis)
		{
			this.stockAxis = stockAxis;
			this.axis = axis;
		}

		public ConvertedValue[] StockAxis => stockAxis;

		public ConvertedValue[] Axis => axis;

		public RelayCommand<IList<GridViewCellInfo>> InterpolateCommand => interpolateCommand ?? (interpolateCommand = new RelayCommand<IList<GridViewCellInfo>>(InterpolateValues, CanInterpolateValues));

		/// <summary>
		/// Each column's DisplayIndex is used directly as the axis index. Example: columns 2, 3 and
		/// 5 give min 2 and max 5, so indices 3 and 4 are rewritten, including the unselected 4.
		/// </summary>
		private void InterpolateValues(IList<GridViewCellInfo> selectedCells)
		{
			int minIndex = int.MaxValue;
			int maxIndex = int.MinValue;
			foreach (GridViewCellInfo selectedCell in selectedCells)
			{
				int columnIndex = selectedCell.Column.DisplayIndex;
				minIndex = Math.Min(minIndex, columnIndex);
				maxIndex = Math.Max(maxIndex, columnIndex);
			}

			float minX = minIndex;
			float maxX = maxIndex;

			float minY = (float)axis[minIndex].Value;
			float maxY = (float)axis[maxIndex].Value;

			// The endpoints are kept as they are; only the entries strictly between them change.
			for (int i = minIndex + 1; i < maxIndex; i++)
			{
				axis[i].Value = MathUtils.LinearInterpolate(i, minX, maxX, minY, maxY);
			}
		}

		private bool CanInterpolateValues(IList<GridViewCellInfo> selectedCells)
		{
			if (selectedCells != null)
			{
				// At least three cells are required, so when the columns are distinct, one lies
				// between the two ends.
				return selectedCells.Count >= 3;
			}

			return false;
		}

		public RelayCommand ResetCommand => resetCommand ?? (resetCommand = new RelayCommand(Reset));

		private void Reset()
		{
			// This loops over axis, so stockAxis must be at least as long as axis.
			for (int i = 0; i < axis.Length; i++)
			{
				axis[i].OriginalValue = stockAxis[i].OriginalValue;
			}
		}
	}
}
