using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using MidaRo.Business.Data.Logging;
using MidaRo.Business.Data.Measurement;

namespace MidaRo.Charts
{
	/// <summary>
	/// Actual data source for log charts.
	/// </summary>
	public class LogSeriesDataSource : INotifyPropertyChanged
	{
		#region Instance Fields
		private PIDDataStream dataStream;
		private Range valueRange;
		private Brush lineColor;
		private bool isHighlighted;
		private bool isVisible = true;

		private PropertyChangedEventHandler propertyChanged;

		/// <summary>
		/// One shared comparer is enough because it keeps no state; every binary search here orders
		/// records by Time alone, so DataStream.Values must already be sorted by Time.
		/// </summary>
		private static DataRecordTimeComparer timeComparer = new DataRecordTimeComparer();

		#endregion

		#region Construction
		/// <summary>
		/// Creates a new LogSeriesDataSource with the specified data stream.
		/// </summary>
		public LogSeriesDataSource(PIDDataStream dataStream)
		{
			this.DataStream = dataStream;
			// ValueRange depends on DataStream, so the stream has to be assigned first.
			this.ValueRange = GetValueRange();
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the datastream of measured data this source will access.
        /// </summary>
        public PIDDataStream DataStream
        {
            get => this.dataStream;
            private set => this.dataStream = value;
        }

		/// <summary>
		/// Gets the range of values this data source will generate.
		/// </summary>
		public Range ValueRange
		{
			get => this.valueRange;
			private set => this.valueRange = value;
		}

		/// <summary>
		/// Gets or sets the color that should be used for drawing.
		/// </summary>
		public Brush LineColor
		{
			get => this.lineColor;

			set
			{
				this.lineColor = value;
				NotifyPropertyChanged(nameof(LineColor));
				NotifyPropertyChanged(nameof(Foreground));
			}
		}

        /// <summary>
        /// Gets the unit to show the values for this log stream in
        /// </summary>
        public MeasurementUnit TargetUnit => DataStream.TargetUnit;

		/// <summary>
		/// Gets the description that should be shown for this data source.
		/// </summary>
		public string Description
		{
			get
			{
				string description = DataStream.PID.Name;
				string unit = $"{TargetUnit}";
				if (!string.IsNullOrEmpty(unit))
				{
					description += $" [{unit?.ToString()}]";
				}

				return description;
			}
		}

		/// <summary>
		/// Gets or sets whether this series is highlighted and should be shown in front of other lines.
		/// </summary>
		public bool IsHighlighted
		{
			get => this.isHighlighted;

			set
			{
				this.isHighlighted = value;
				NotifyPropertyChanged(nameof(IsHighlighted));
			}
		}

		/// <summary>
		/// Gets or sets whether this series is visible.
		/// </summary>
		public bool IsVisible
		{
			get => this.isVisible;

			set
			{
				this.isVisible = value;
				NotifyPropertyChanged(nameof(IsVisible));
				NotifyPropertyChanged(nameof(ShowInLog));
            }
        }

        /// <summary>
        /// The time of the first sample, in seconds.
        /// </summary>
        public double Min => DataStream.FirstRecord.Time;

        /// <summary>
        /// The time of the last sample, in seconds.
        /// </summary>
        public double Max => DataStream.LastRecord.Time;

        /// <summary>
        /// The mean time between samples in seconds; infinite for a single sample, which has none.
        /// </summary>
        public double Step => DataStream.Values.Count < 2 ? double.PositiveInfinity : DataStream.AverageResolution.TotalSeconds;

        public string Name => DataStream.PID.Name;

        /// <summary>
        /// The unit's symbol.
        /// </summary>
        public string EngineeringUnits => $"{TargetUnit}";

        public string ToolTip => Description;

        /// <summary>
        /// The line colour, for the series' axis.
        /// </summary>
        public Brush Foreground => LineColor;

        public bool ShowInLog => IsVisible;

        /// <summary>
        /// The value shown at that time (see FindValue); NaN where there is none.
        /// </summary>
        public double GetValue(double time) => FindValue(time).Value;

        /// <summary>
        /// Gets the typical value range for a PID
        /// </summary>
        private Range GetValueRange()
        {
            // MinValue and MaxValue are read through .Value, so the stream needs both to be known
            // when the range is built.
            double min = DataStream.MinValue.Value;
            double max = DataStream.MaxValue.Value;
            // A flat series would give a zero-length range and a division by zero when mapped to
            // pixels; widening it by one on each side gives, for example, 5..5 becoming 4..6.
            if (min == max)
            {
                min--;
                max++;
            }

            return new Range(min, max);
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Finds the value for the specified timestamp. If no exact timestamp is known,
        /// it is interpolated from the two nearest values. When no data is known for the
        /// specified time, NaN is returned.
        /// </summary>
        public ConvertedValue FindValue(double time)
        {
            return FindValue(time, false);
        }

		/// <summary>
		/// Finds the value for the specified timestamp. If no exact timestamp is known,
		/// it is interpolated from the two nearest values. In case extrapolation is on
		/// and no values are available at he front/end, they are extrapolated. When no data
		/// is known for the specified time, NaN is returned.
		/// </summary>
		public ConvertedValue FindValue(double time, bool extrapolateEndValues)
		{
			PIDDataRecord searchRecord = new PIDDataRecord { Time = time };
			// List.BinarySearch returns the bitwise complement of the insertion index when there
			// is no exact match, which the branch below decodes.
			int index = DataStream.Values.BinarySearch(searchRecord, timeComparer);

			// If we didn't find a value...
			if (index < 0)
			{
				// Test where the point should have been
				index = ~index;
				// Interpolation needs a neighbour on both sides, so insertion at 0 or at Count
				// falls through to the edge handling.
				if (index > 0 && index < DataStream.Values.Count)
				{
					// We're between points if none of the edge cases apply, so interpolate
					PIDDataRecord previousPoint = DataStream.Values[index - 1];
					PIDDataRecord nextPoint = DataStream.Values[index];

					return PIDDataRecord.LinearInterpolation(previousPoint, nextPoint, time).Value;
				}
				else if (extrapolateEndValues)
				{
					// We're at one of the edges, so check
					if (index == 0)
					{
						// Before all data, return first value
						return DataStream.FirstRecord.Value;
					}
					else if (index == DataStream.Values.Count)
					{
						// After all data, return last value
						return DataStream.LastRecord.Value;
					}
				}

				// Exact time doesn't appear in data, no interpolation based on previous/next
				// neighbours, use NaN
				return new ConvertedValue { OriginalValue = double.NaN };
			}
			else
			{
				return DataStream.Values[index].Value;
			}
		}

		/// <summary>
		/// Filters the data by resampling it.
		/// </summary>
		/// <param name="wasResampled">Returns whether the data has been resampled or the entire data has been returned.</param>
		public IEnumerable<PIDDataRecord> GetFilteredPoints(Range visibleRange, double controlWidth, out bool wasResampled)
		{
			List<PIDDataRecord> dataPoints = DataStream.Values;

			// Cannot filter anything
			if (dataPoints.Count <= 1)
			{
				wasResampled = false;
				return DataStream.Values;
			}

			double averageResolutionSeconds = DataStream.AverageResolution.TotalSeconds;
			// This is the number of samples expected in the visible span; for example, 60 s at 0.1
			// s per sample gives 600, which is more than a 400 pixel wide control, so the data
			// gets resampled.
			double resolutionForVisibleRange = visibleRange.Length / averageResolutionSeconds;

			// We can do a resampling to make the graph smoother/faster drawing
			if (resolutionForVisibleRange > controlWidth)
			{
				wasResampled = true;

				// Downsampling from this number
				double step = visibleRange.Length / controlWidth;
				return InterpolatePoints(visibleRange, step);
			}

			wasResampled = false;

			// We can filter the range directly (not interpolated)
			GetIndexExtremesForVisibleRange(visibleRange, out int firstPointIndex, out int lastPointIndex);
			// Both ends are inclusive, so the span between them gets one added.
			int dataPointsInRange = lastPointIndex - firstPointIndex + 1;
			return dataPoints.Skip(firstPointIndex).Take(dataPointsInRange);
		}

        private sealed class DataRecordTimeComparer : IComparer<PIDDataRecord>
		{
			/// <summary>
			/// Only Time is compared, so two records with the same time count as equal and a search
			/// may land on either of them.
			/// </summary>
			public int Compare(PIDDataRecord first, PIDDataRecord second)
			{
				return first.Time.CompareTo(second.Time);
			}
		}
		
		/// <summary>
		/// Returns a list of points that have all been (linearly) interpolated over the visible timestamp range
		/// with a fixed step. This can be used to resample (or clear up) the data.
		/// </summary>
		public IEnumerable<PIDDataRecord> InterpolatePoints(Range visibleRange, double step)
		{
			int dataPointIndex;
			double timeStamp;
			List<PIDDataRecord> allPoints = DataStream.Values;
			
			// We need the range limits saved in the structure
			PIDDataRecord firstPoint = new PIDDataRecord { Time = visibleRange.Min };
			PIDDataRecord lastPoint = new PIDDataRecord { Time = visibleRange.Max };

			// Get the extremes of the data set
			GetIndexExtremesForVisibleRange(visibleRange, out int firstIndex, out int lastIndex);
			// Both ends are inclusive; this count limits each search below to the records that
			// cover the visible range.
			int rangeSize = lastIndex - firstIndex + 1;

			// Actual algorithm
			List<PIDDataRecord> result = new List<PIDDataRecord>((int)(visibleRange.Length / step) + 1);
			for (timeStamp = visibleRange.Min; timeStamp <= visibleRange.Max; timeStamp += step)
			{
				// No need to build up list if we're not at all in the range
				if (timeStamp < firstPoint.Time || timeStamp > lastPoint.Time)
				{
					continue;
				}

				// Get the indices of the two datapoints
				PIDDataRecord searchPoint = new PIDDataRecord { Time = timeStamp };
				dataPointIndex = allPoints.BinarySearch(firstIndex, rangeSize, searchPoint, timeComparer);

				if (dataPointIndex < 0)
				{
					// We didn't find an exact value, so interpolate if it doesn't start/end the data
					dataPointIndex = ~dataPointIndex;
					// The index is into the full list, so edges are tested against the full Count
					// and not against the searched span.
					if (dataPointIndex > 0 && dataPointIndex < allPoints.Count)
					{
						PIDDataRecord previousPoint = allPoints[dataPointIndex - 1];
						PIDDataRecord nextPoint = allPoints[dataPointIndex];

						PIDDataRecord newPoint = PIDDataRecord.LinearInterpolation(previousPoint, nextPoint, timeStamp);
						result.Add(newPoint);
					}
				}
				else
				{
					result.Add(allPoints[dataPointIndex]);
				}
			}

			return result;
		}

        /// <summary>
        /// Returns the indices within the data set for the specified visible range, so that all data within the specified range
        /// can be retrieved.
        /// </summary>
        private void GetIndexExtremesForVisibleRange(Range visibleRange, out int firstIndex, out int lastIndex)
        {
            List<PIDDataRecord> allPoints = DataStream.Values;

            // Search the extremes on both sides
            PIDDataRecord firstPoint = new PIDDataRecord { Time = visibleRange.Min };
            firstIndex = allPoints.BinarySearch(firstPoint, timeComparer);

            // It's likely the value isn't exactly in the set, then 
            if (firstIndex < 0)
            {
                // Use the value just before the end, as the previous is visible
                firstIndex = ~firstIndex;
                if (firstIndex > 0)
                {
                    firstIndex--;
                }
            }

            PIDDataRecord lastPoint = new PIDDataRecord { Time = visibleRange.Max };
            // The search starts at firstIndex because the end of the range cannot come before its
            // start.
            lastIndex = allPoints.BinarySearch(firstIndex, allPoints.Count - firstIndex, lastPoint, timeComparer);

            // It's likely the value isn't exactly in the set, then 
            if (lastIndex < 0)
            {
                // Use the value just after the end, as the previous is visible
                lastIndex = ~lastIndex;
                // A missing end time gives the record just after the range, so the line runs off
                // the right edge; it is capped at the last index when the range goes past all
                // data.
                if (lastIndex > allPoints.Count - 1)
                {
                    lastIndex = allPoints.Count - 1;
                }
            }
        }
		#endregion

		#region INotifyPropertyChanged Members
		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				// These accessors add and remove handlers with a compare-and-swap loop, so
				// concurrent subscribers never overwrite each other; the loop retries until no
				// other thread has changed the field in between.
				PropertyChangedEventHandler handler = this.propertyChanged;
				PropertyChangedEventHandler assumed;

				do
				{
					assumed = handler;
					PropertyChangedEventHandler combined = (PropertyChangedEventHandler)Delegate.Combine(assumed, value);
					handler = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, combined, assumed);
				}
				while (handler != assumed);
			}

			remove
			{
				PropertyChangedEventHandler handler = this.propertyChanged;
				PropertyChangedEventHandler assumed;

				do
				{
					assumed = handler;
					PropertyChangedEventHandler removed = (PropertyChangedEventHandler)Delegate.Remove(assumed, value);
					handler = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, removed, assumed);
				}
				while (handler != assumed);
			}
		}

		/// <summary>
		/// Signals that the specified property has changed with a new value
		/// </summary>
		private void NotifyPropertyChanged(string name)
		{
			// The field is copied once so that a handler removed on another thread between the
			// null check and the call cannot cause a null invocation.
			PropertyChangedEventHandler handler = this.propertyChanged;
			if (null == handler)
			{
				return;
			}

			handler(this, new PropertyChangedEventArgs(name));
		}

		/// <summary>
		/// Performs a full property update after resetting the data source.
		/// </summary>
		public void UpdatePropertiesFromDataStream()
		{
			this.ValueRange = GetValueRange();

			// Tell listeners we've changed length or bounds, which in turn should refresh everything
			NotifyPropertyChanged(null);
		}
		#endregion
	}
}
