/*
 * Shows one logged data stream as a chart line with its visibility, color, min/max, resolution and
 * the value at the cursor. It wraps a LogSeriesDataSource and listens to its PropertyChanged
 * through a weak event, so the source does not keep this object alive, then raises its own
 * matching properties. A color change is also stored per PID on the vehicle whose VIN matches the
 * log and announced with a PidHolder message. UpdateCurrentTime takes a cursor time and refreshes
 * CurrentValue from what FindValue returns.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using MidaRo.Business.Common;
using MidaRo.Business.Data.Logging;
using MidaRo.Business.Data.Measurement;
using MidaRo.Business.Vehicles;
using MidaRo.Charts;

namespace MidaRo.FrontEnd.ViewModel
{
    class LineGraphViewModel : ViewModelBase
    {
        /// <summary>
        /// Used only for its VIN, to find the vehicle that owns the log when a color is saved.
        /// </summary>
        private BaseDataLog dataLog;
        private LogSeriesDataSource dataSource;
        private ConvertedValue currentValue;

        public LineGraphViewModel(LogSeriesDataSource dataSource, BaseDataLog dataLog)
        {
            this.dataLog = dataLog;

            this.DataSource = dataSource;
            // CurrentValue starts as NaN in the stream's unit, target unit and format, so it holds
            // no reading until UpdateCurrentTime finds a value.
            this.CurrentValue = new ConvertedValue()
            {
                OriginalUnit = DataSource.DataStream.PID.Unit,
                TargetUnit = DataSource.DataStream.TargetUnit,
                StringFormat = DataSource.DataStream.PID.StringFormat,
                OriginalValue = double.NaN
            };

            WeakEventManager<LogSeriesDataSource, System.ComponentModel.PropertyChangedEventArgs>
                .AddHandler(DataSource, nameof(DataSource.PropertyChanged), DataSourcePropertyChanged);
        }

        public Brush LineColor
        {
            get { return DataSource.LineColor; }
            set
            {
                DataSource.LineColor = value;

                //remember the color if there is a vehicle
                if (string.IsNullOrEmpty(dataLog.VIN))
                    return;

                var vehicle = VehicleManager.Instance.GetAllVehicles().FirstOrDefault(v => v.VIN == dataLog.VIN);
                if (vehicle == null)
                    return;

                var pid = DataSource.DataStream.PID;
                var customizations = vehicle.GetPIDCustomizations();
                // When the PID has no customization yet, a new one is created so the color can be
                // set on it.
                var customization = customizations.GetForPID(pid) ?? new PIDCustomization(pid);

                // Picking the PID's default color stores null instead of that color; if nothing
                // else is customized, the PID's entry is removed altogether, so only real
                // overrides are saved.
                var sameAsDefault = value == pid.GetDefaultColor();
                customization.LineColor = sameAsDefault ? null : value;

                if (customization.IsAnythingCustomized)
                    customizations[pid] = customization;
                else
                    customizations.Remove(pid);

                vehicle.SavePIDCustomizations(customizations);

                // Customizations are written onto the vehicle first and the vehicle is persisted
                // after, so the update includes the new color.
                VehicleManager.Instance.UpdateVehicle(vehicle);

                var message = new PidHolder();
                message.SetPid(pid);
                MessengerInstance.Send(message);
                // LightColor is derived from LineColor, so it has to be raised as well.
                RaisePropertyChanged(nameof(LightColor));
            }
        }

        public LogSeriesDataSource DataSource
        {
            get { return dataSource; }
            private set { dataSource = value; }
        }

        public ConvertedValue CurrentValue
        {
            get { return currentValue; }
            private set { currentValue = value; }
        }

        public bool ShowGraph
        {
            get { return DataSource.IsVisible; }
            set
            {
                DataSource.IsVisible = value;
                RaisePropertyChanged(nameof(LightColor));
            }
        }

        public string Description
        {
            get { return DataSource.Description; }
        }

        public ConvertedValue MinValue
        {
            get { return DataSource.DataStream.MinValue; }
        }

        public ConvertedValue MaxValue
        {
            get { return DataSource.DataStream.MaxValue; }
        }

        public TimeSpan AverageResolution
        {
            get { return DataSource.DataStream.AverageResolution; }
        }

        public Color LightColor
        {
            get
            {
                // LineColor must be a SolidColorBrush here; any other brush type makes the cast
                // throw.
                return ((SolidColorBrush)DataSource.LineColor).MakeTransparent(0.2).Color;
            }
        }

        private void DataSourcePropertyChanged(object source, System.ComponentModel.PropertyChangedEventArgs eventArgs)
        { 
            if (eventArgs.PropertyName == nameof(DataSource.IsVisible))
            {
                RaisePropertyChanged(nameof(ShowGraph));
                RaisePropertyChanged(nameof(LightColor));
            }
            else if (eventArgs.PropertyName == nameof(DataSource.TargetUnit))
            {
                CurrentValue.TargetUnit = ((LogSeriesDataSource)source).TargetUnit;
                RaisePropertyChanged(nameof(CurrentValue));
            }
            else if (eventArgs.PropertyName == nameof(DataSource.LineColor))
            {
                RaisePropertyChanged(nameof(LineColor));
            }
            else if (string.IsNullOrEmpty(eventArgs.PropertyName))
            {
                CurrentValue.TargetUnit = ((LogSeriesDataSource)source).TargetUnit;
                RaisePropertyChanged(null);
            }
        }

        public void UpdateCurrentTime(double time)
        {
            var value = DataSource.FindValue(time);
            // When no value exists for that time, the previous reading is kept rather than
            // cleared.
            if (value != null)
            {
                CurrentValue.OriginalValue = value.OriginalValue;
                RaisePropertyChanged(nameof(CurrentValue));
            }
        }


    }
}
