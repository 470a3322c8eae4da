using System;
using System.Collections.Generic;
using System.Linq;

using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;

namespace Common.TargetCalculator {
	/// <summary>
	/// Base helper class for Nal target calculation methods
	/// </summary>
	abstract class BaseNalTargetCalculator: BaseTargetCalculator, IDisposable {

		// required frequencies for formulas
		protected static readonly int[] c_RequiredFrequencies = new int[] { 500, 1000, 2000, 4000 };

		// nal-nl1-compatible measurement frequencies
		protected static readonly int[] c_frequencies9 = new int[] { 250, 500, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };
		// recdb / reugb frequencies
		protected static readonly int[] c_frequencies19 = new int[] { 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000 };

		/// <summary>
		/// Index 0 and 1 hold one ear each, as given by Earside.Index(); measured points are kept
		/// as passed in.
		/// </summary>
		protected readonly IList<GainPoint>[] m_recd = new IList<GainPoint>[2];
		protected readonly IList<GainPoint>[] m_reug = new IList<GainPoint>[2];
		/// <summary>
		/// Derived values on the 19-point grid, rebuilt from the measured points or, when none are
		/// usable, from predicted values, so they are not null after a recalculation.
		/// </summary>
		protected readonly double[][] m_internalRecd = new double[2][];
		protected readonly double[][] m_internalReur = new double[2][];

		protected abstract double[] CalcPredictedRecd(Earside earside);
		protected abstract double[] CalcPredictedReur();

		public BaseNalTargetCalculator(IList<FittingCurveType> supportedCurveTypes) : base(supportedCurveTypes) {
		}

		#region Properties

		public override ISettings Settings {
			get => base.Settings;
			set {
				// Unchanged settings keep the existing subscription, so the handler is never
				// attached twice.
				if (Settings == value) return;

				// Settings SettingsChanged registrieren
				Config.TestSettings.Rem.Fitting.FittingSettings fitting = FittingSettings;
				if (fitting != null) {
					if (fitting.FittingNalSettings != null) {
						fitting.FittingNalSettings.PropertyChanged -= OnNalSettingsPropertyChanged;
					}
				}

				base.Settings = value;

				fitting = FittingSettings;
				if (fitting != null) {
					if (fitting.FittingNalSettings != null) {
						fitting.FittingNalSettings.PropertyChanged += OnNalSettingsPropertyChanged;
					}
				}
			}
		}

		public override bool SetReug(Earside earside, IList<GainPoint> reug) {
			// Binds to the array slot, so assigning target below replaces this ear's stored list.
			ref IList<GainPoint> target = ref m_reug[earside.Index()];

			if (target == reug) return false;

			if (target != null && reug != null) {
				// An equal new list counts as no change and avoids an unneeded recalculation.
				if (target.SequenceEqual(reug)) return false;
			}

			target = reug;
			// Derived values are rebuilt before targets update, so targets see the new
			// measurement.
			CalcReur(earside);
			// While suppressed, only the derived values change and targets wait for a later
			// update.
			if (!IsSuppressed) UpdateTargets(null);
			return true;
		}

		public override bool SetRecd(Earside earside, IList<GainPoint> recd) {
			ref IList<GainPoint> target = ref m_recd[earside.Index()];

			if (target == recd) return false;

			if (target != null && recd != null) {
				if (target.SequenceEqual(recd)) return false;
			}

			target = recd;
			CalcRecd(earside);
			if (!IsSuppressed) UpdateTargets(null);
			return true;
		}

		/// <summary>
		/// Prepares "handled" measurement points
		/// Required measurement points are added (extrapolated if measurement points outside of lower/upper bounds)
		/// Other measurement points are discarded (NAL formulas can't handle those)
		/// </summary>
		protected virtual void CalcReur(Earside earside = Earside.Binaural) {
			// Both ears are handled by recursing per side, so Index() is only called for a single
			// ear.
			if (earside.IsBinaural()) {
				CalcReur(Earside.Left);
				CalcReur(Earside.Right);
				return;
			}

			int index = earside.Index();
			// Cleared first so a failed or missing measurement falls back to the prediction
			// instead of keeping stale data.
			m_internalReur[index] = null;

			if (m_reug[index] != null) {
				// Points are padded to the 19 standard frequencies; a null result means the
				// measurement can't be used.
				var reug = EnsureRequiredPoints(m_reug[index].Select(p => (p.Frequency, p.Gain)).ToList(), c_frequencies19);
				if (reug != null) m_internalReur[index] = reug.Select(p => p.Item2).ToArray();
			}

			if (m_internalReur[index] == null) {
				m_internalReur[index] = CalcPredictedReur();
			}
		}
		/// <summary>
		/// Prepares "handled" measurement points
		/// Required measurement points are added (extrapolated if measurement points outside of lower/upper bounds)
		/// Other measurement points are discarded (NAL formulas can't handle those)
		/// </summary>
		protected virtual void CalcRecd(Earside earside = Earside.Binaural) {
			if (earside.IsBinaural()) {
				CalcRecd(Earside.Left);
				CalcRecd(Earside.Right);
				return;
			}

			int index = earside.Index();
			// Cleared first so a failed or missing measurement falls back to the prediction
			// instead of keeping stale data.
			m_internalRecd[index] = null;
			if (m_recd[index] != null) {
				var recd = EnsureRequiredPoints(m_recd[index].Select(p => (p.Frequency, p.Gain)).ToList(), c_frequencies19);
				if (recd != null) m_internalRecd[index] = recd.Select(p => p.Item2).ToArray();
			}

			if (m_internalRecd[index] == null) {
				// Prediction takes the ear side, so each ear may get its own value.
				m_internalRecd[index] = CalcPredictedRecd(earside);
			}
		}

		private void OnNalSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args) {
			OnSettingsChanged(args.PropertyName);
		}

		#endregion Properties

		#region Eventhandlers

		/// <summary>
		/// Method handles changed Client Data
		/// </summary>
		protected override void OnClientChanged() {
			// Predictions may depend on client data, so both ears are rebuilt before the base
			// class recalculates targets.
			CalcRecd();
			CalcReur();
			base.OnClientChanged();
		}

		/// <summary>
		/// Method handles changed HearingAid Settings
		/// </summary>
		/// <param name="propertyName"></param>
		protected override void OnHearingAidSettingsChanged(string propertyName) {
			// Only RECD is rebuilt here; it runs before the base handler so targets use the new
			// values.
			CalcRecd();
			base.OnHearingAidSettingsChanged(propertyName);
		}

		protected override void UpdateHearingAidSetting() {
			// Base settings are applied first, since the predictions below may read them.
			base.UpdateHearingAidSetting();
			CalcReur();
			CalcRecd();
		}

		#endregion Eventhandlers

		#region Helper Methods

		/// <summary>
		/// Method transfigures an index value (resolution 9 frequencies) to a nal-nl1-compatible frequency value
		/// </summary>
		/// <param name="idx"></param>
		/// <returns></returns>
		protected int IndexToFrequency9(int idx) {
			// idx must be 0..8; other values throw.
			return c_frequencies9[idx];
		}
		/// <summary>
		/// Method transfigures an index value (resolution 19 frequencies) to a reur/recd-compatible frequency value
		/// </summary>
		/// <param name="idx"></param>
		/// <returns></returns>
		protected int IndexToFrequency19(int idx) {
			// idx must be 0..18; other values throw.
			return c_frequencies19[idx];
		}

		/// <summary>
		/// Method searches for the Index to the resolution 9 frequency array which contains the passed frequency value
		/// </summary>
		/// <param name="freq">Frequency value to search for</param>
		/// <returns>Index to current Frequencies array (-1 if not found)</returns>
		protected int FrequencyToIndex9(int freq) {
			return Array.FindIndex(c_frequencies9, f => f == freq);
		}

		/// <summary>
		/// Method searches for the Index to the resolution 19 frequency array which contains the passed frequency value
		/// </summary>
		/// <param name="freq">Frequency value to search for</param>
		/// <returns>Index to current Frequencies array (-1 if not found)</returns>
		protected int FrequencyToIndex19(int freq) {
			return Array.FindIndex(c_frequencies19, f => f == freq);
		}

		/// <summary>
		/// Method searches for the Index to the frequency array which contains the passed frequency value
		/// </summary>
		/// <param name="points">List with reference to current measurement points</param>
		/// <param name="freq">Frequency value to search for</param>
		/// <returns>Index to List entry (-1 if not found)</returns>
		private int FrequencyToIndex(IList<GainPoint> points, int freq) {
			// Returns the first match, so duplicate frequencies after it are ignored.
			for (int i = 0; i < points.Count; i++) {
				if (points[i].Frequency == freq) return i;
			}
			return -1;
		}

		#endregion Helper Methods

		public override void Dispose() {
			// Detaches from the NAL settings that are current now, matching the subscription made
			// in the setter.
			if (FittingSettings?.FittingNalSettings != null) {
				FittingSettings.FittingNalSettings.PropertyChanged -= OnNalSettingsPropertyChanged;
			}
			base.Dispose();
		}
	}
}
