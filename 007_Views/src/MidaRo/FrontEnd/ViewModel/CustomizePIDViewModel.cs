/*
 * Edits a PIDCustomization for a dialog: line colour, display unit, alert thresholds and, when the
 * PID has a parametrization, a preset and parameter values. Colour, unit and alert setters write
 * straight into the customization. Colour and unit store null when the default is chosen. The
 * preset and parameter choices are copied back to the customization only in EndEdit. CancelEdit
 * depends on BeginEdit having first captured a memento.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using MidaRo.Business.Data.Logging;
using MidaRo.Business.Data.Measurement;

namespace MidaRo.FrontEnd.ViewModel
{
  internal class CustomizePIDViewModel : GalaSoft.MvvmLight.ViewModelBase, System.ComponentModel.IEditableObject
  {
    EditMemento<CustomizePIDViewModel> memento;
    PIDCustomization customization;
    Brush defaultColor;

    public CustomizePIDViewModel(PIDCustomization customization)
    {
      this.customization = customization;
      GroupUnits = customization.PID.Unit.Group.Units.Select(x => new MeasurementUnitViewModel(x));
      // The default brush is looked up in the default palette by the PID's ID.
      defaultColor = MidaRo.Business.Visual.ColorPalette.DefaultPalette.Brushes[customization.PID.ID];
      ShowParametrization = customization.PIDParametrization != null;
      if (customization.PIDParametrization != null)
      {
        ParameterDescription = customization.PIDParametrization.ParameterDescription;
        Parameters = customization.PIDParametrization.Parameters.Select(x => new PIDParameterViewModel(x)).ToArray();
        ParametrizationPresetDescription = customization.PIDParametrization.PresetDescription;
        var presets = customization.PIDParametrization.Presets.Select(x => new PIDParametrizationPresetViewModel(x)).ToList();
        // This extra entry has no preset, so its Preset is null. The fallback below picks it when
        // no real preset applies.
        presets.Add(new PIDParametrizationPresetViewModel());
        ParametrizationPresets = presets;
        if (customization.SelectedParametrizationPreset != null)
        {
          SelectedParametrizationPreset = ParametrizationPresets.FirstOrDefault(x => x.Preset == customization.SelectedParametrizationPreset);
        }
        else
        {
          // With no saved preset, the first preset whose every key/value pair appears among the
          // stored values is chosen. For example, stored {a:1, b:2} matches a preset {a:1}. This
          // assignment runs the setter, which overwrites parameters with preset values. The loop
          // that follows then reapplies the stored values, so stored values take precedence.
          SelectedParametrizationPreset = ParametrizationPresets.FirstOrDefault(x => x.Preset != null && x.Preset.ParameterValues.All(pv => customization.ParameterValues.Contains(pv)));
          foreach (var parameter in customization.ParameterValues)
          {
            var parameterViewModel = Parameters.FirstOrDefault(x => x.ID == parameter.Key);
            if (parameterViewModel != null)
            {
              parameterViewModel.Value = parameter.Value;
            }
          }
        }
        // Reached when the saved preset is not in the list or no preset matched. The preset-less
        // entry is preferred, otherwise the first entry.
        if (SelectedParametrizationPreset == null)
        {
          SelectedParametrizationPreset = ParametrizationPresets.FirstOrDefault(x => x.Preset == null) ??
            ParametrizationPresets.FirstOrDefault();
        }
      }
    }

    public string PIDName => customization.PID.Name;

    public Brush LineColor
    {
      // A null stored colour means the palette default is shown.
      get => this.customization.LineColor ?? defaultColor;
      set
      {
        // Choosing the default brush stores null, so the line keeps following the palette rather
        // than holding a fixed brush.
        if (value == defaultColor)
        {
          this.customization.LineColor = null;
        }
        else
        {
          this.customization.LineColor = value;
        }
      }
    }

    public MeasurementUnitViewModel Unit
    {
      // A null unit means the group's default unit. Otherwise a new view model wraps the stored
      // unit with the extra true argument.
      get => this.customization.Unit == null ? GroupUnits.First(x => x.IsDefault) : new MeasurementUnitViewModel(this.customization.Unit, true);
      set
      {
        // Selecting the default unit clears the stored unit instead of saving it.
        if (value.IsDefault)
        {
          this.customization.Unit = null;
        }
        else
        {
          this.customization.Unit = value.MeasurementUnit;
        }
      }
    }

    /// <summary>
    /// The unit selector is only useful when the group offers more than one unit.
    /// </summary>
    public bool CanChangeUnits => GroupUnits.Count() > 1;

    public IEnumerable<MeasurementUnitViewModel> GroupUnits { get; private set; }

    public string ParameterDescription { get; private set; }

    public IEnumerable<PIDParameterViewModel> Parameters { get; private set; }

    public string ParametrizationPresetDescription { get; private set; }

    public IEnumerable<PIDParametrizationPresetViewModel> ParametrizationPresets { get; private set; }

    PIDParametrizationPresetViewModel selectedParametrizationPreset;
    public PIDParametrizationPresetViewModel SelectedParametrizationPreset
    {
      get => selectedParametrizationPreset;
      set
      {
        selectedParametrizationPreset = value;
        // Applying a preset pushes each of its values into the matching parameter view model. The
        // custom entry with no preset leaves the current values alone.
        if (selectedParametrizationPreset?.Preset != null)
        {
          foreach (var parameterValuePair in selectedParametrizationPreset.Preset.ParameterValues)
          {
            // Single throws unless exactly one parameter has the preset's key.
            var parameter = Parameters.Single(x => x.ID == parameterValuePair.Key);
            parameter.Value = parameterValuePair.Value;
          }
        }
        // These notifications are raised even when no values changed, so bindings refresh the
        // parameter list and custom-preset state.
        this.RaisePropertyChanged(nameof(Parameters));
        this.RaisePropertyChanged(nameof(IsCustomPresetSelected));
      }
    }

    public bool ShowParametrization { get; private set; }

    public bool IsCustomPresetSelected => SelectedParametrizationPreset?.IsCustom ?? false;

    public bool AlertWhenExceeds
    {
      get => customization.AlertWhenExceeds;
      set
      {
        customization.AlertWhenExceeds = value;
        RaisePropertyChanged(nameof(AlertWhenExceeds));
        RaisePropertyChanged(nameof(IsAlertEnabled));
      }
    }

    public double ExceedsValue
    {
      get => customization.ExceedsValue;
      set
      {
        customization.ExceedsValue = value;
        RaisePropertyChanged(nameof(ExceedsValue));
      }
    }

    public bool AlertWhenFallsBelow
    {
      get => customization.AlertWhenFallsBelow;
      set
      {
        customization.AlertWhenFallsBelow = value;
        RaisePropertyChanged(nameof(AlertWhenFallsBelow));
        RaisePropertyChanged(nameof(IsAlertEnabled));
      }
    }

    public double FallsBelowValue
    {
      get => customization.FallsBelowValue;
      set
      {
        customization.FallsBelowValue = value;
        RaisePropertyChanged(nameof(FallsBelowValue));
      }
    }

    public bool PlaySound
    {
      get => customization.PlaySound;
      set
      {
        customization.PlaySound = value;
        RaisePropertyChanged(nameof(PlaySound));
      }
    }

    /// <summary>
    /// True when either alert kind is switched on.
    /// </summary>
    public bool IsAlertEnabled => AlertWhenExceeds ? true : AlertWhenFallsBelow;

    public void BeginEdit()
    {
      memento = new EditMemento<CustomizePIDViewModel>(this);
    }

    public void CancelEdit()
    {
      // Restores the state captured by BeginEdit; memento is unset until BeginEdit has run.
      memento.Restore(this);
    }

    public void EndEdit()
    {
      if (ShowParametrization)
      {
        customization.SelectedParametrizationPreset = SelectedParametrizationPreset?.Preset;
        // The stored values are replaced by a new dictionary keyed by parameter ID.
        customization.ParameterValues = Parameters.ToDictionary(x => x.ID, x => x.Value);
      }
    }
  }
}
