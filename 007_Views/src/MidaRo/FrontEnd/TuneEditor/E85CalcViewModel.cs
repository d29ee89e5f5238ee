/*
 * Computes the specific gravity and stoichiometric air-fuel ratio of a gasoline-ethanol blend.
 * Setting either percentage sets the other to its complement and then recomputes the three
 * read-only outputs, raising change notifications along the way. The adjusted gravity scales the
 * blend gravity by how far the blend's stoich ratio falls below pure gasoline. The constructor
 * starts at 83% ethanol. With that default, gravity is 0.78482, stoich is 9.969, and the adjusted
 * gravity is about 0.5322.
 */
using MidaRo.FrontEnd.Common;

namespace MidaRo.FrontEnd.TuneEditor
{
	internal class E85CalcViewModel : BaseViewModel
	{
		private const double GasolineSpecificGravity = 0.74; // this is an approximate number for gasoline, a standard, though the range is 0.68 to 0.88
		private const double EthanolSpecificGravity = 0.794; // this is based off newly found 94% purity E85, it may change

		private const double GasolineAFR = 14.7; //air to fuel ratio at stoich
		private const double EthanolAFR = 9.0; //air to fuel ratio at stoich

		private double gasolinePercentage;
		private double ethanolPercentage;

		private double specificGravity;
		private double stoichAFR;
		private double adjustedSpecificGravity;

		private const double DefaultEthanolPercentage = 83;

		public E85CalcViewModel()
		{
			EthanolPercentage = DefaultEthanolPercentage;
		}

		public double GasolinePercentage
		{
			get => gasolinePercentage;
			set
			{
				gasolinePercentage = value;
				OnPropertyChanged(nameof(GasolinePercentage));

				// This writes the field rather than the property. Going through the other setter
				// would call back into this one without end.
				ethanolPercentage = 100.0 - value;
				OnPropertyChanged(nameof(EthanolPercentage));

				// Both percentages must be updated before this call, because RecalcValues reads
				// the fields.
				RecalcValues();
			}
		}

		public double EthanolPercentage
		{
			get => ethanolPercentage;
			set
			{
				ethanolPercentage = value;
				OnPropertyChanged(nameof(EthanolPercentage));

				gasolinePercentage = 100.0 - value;
				OnPropertyChanged(nameof(GasolinePercentage));

				RecalcValues();
			}
		}
		public double SpecificGravity
		{
			get => specificGravity;
			private set
			{
				specificGravity = value;
				OnPropertyChanged(nameof(SpecificGravity));
			}
		}

		public double StoichAFR
		{
			get => stoichAFR;
			private set
			{
				stoichAFR = value;
				OnPropertyChanged(nameof(StoichAFR));
			}
		}

		public double AdjustedSpecificGravity
		{
			get => adjustedSpecificGravity;
			private set
			{
				adjustedSpecificGravity = value;
				OnPropertyChanged(nameof(AdjustedSpecificGravity));
			}
		}

		/// <summary>
		/// The order matters: stoichAFR must be set before afrChangeRatio is computed from it. Pure
		/// gasoline gives a ratio of 1, and pure ethanol gives 9/14.7, about 0.612.
		/// </summary>
		private void RecalcValues()
		{
			SpecificGravity = WeightedAverage(EthanolSpecificGravity, GasolineSpecificGravity, ethanolPercentage, gasolinePercentage);
			StoichAFR = WeightedAverage(EthanolAFR, GasolineAFR, ethanolPercentage, gasolinePercentage);

			double afrChangeRatio = stoichAFR / GasolineAFR;

			AdjustedSpecificGravity = SpecificGravity * afrChangeRatio;
		}

		private double WeightedAverage(double x1, double x2, double w1, double w2)
		{
			// The setters keep the two weights summing to 100, so the denominator is always 100.
			// Out-of-range input such as 120 and -20 still divides cleanly.
			double weightDenom = w1 + w2;

			return x1 * w1 / weightDenom + x2 * w2 / weightDenom;
		}
	}
}
