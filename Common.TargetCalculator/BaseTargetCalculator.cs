/*
 * Base class for prescription target calculators: it holds the fitting settings and audiometry
 * data set that a subclass calculates from. It also provides shared helpers that resample
 * thresholds onto required frequencies, convert thresholds to SPL and space channel crossover
 * frequencies. Assigning Settings or DataSet, and property changes on the settings objects it
 * subscribes to, lead to the virtual UpdateTargets, which subclasses override;
 * InvokeTargetsUpdated lets them raise TargetsUpdated. Suppress keeps a nesting count, and while
 * that count is above zero these triggers skip UpdateTargets; releasing the outermost level runs
 * it once through OnUnsuppressed. Dispose detaches the handlers that Settings and the per-ear
 * hearing-aid slots attached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Math;

using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;

using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Rem.Fitting;

using Common.Data.Aud.Audiometry;

namespace Common.TargetCalculator
{
	public abstract class BaseTargetCalculator : PropertyChangeHelper, ITargetCalculator
	{
		#region Members
		/// <summary>
		/// Backing store for Settings; the base change handlers are attached to this object and to
		/// its FittingClientSettings and FittingOutputSettings.
		/// </summary>
		private FittingSettings m_settings;
		private IList<FittingCurveType> m_supportedCurveTypes;
		private Exception m_lastException;

		/// <summary>
		/// Null whenever DataSet was given something that is not an AudiometryDataSet; subclasses
		/// read it directly and must check for null.
		/// </summary>
		protected AudiometryDataSet m_dataSet;
		/// <summary>
		/// Nesting count for Suppress; zero means not suppressed.
		/// </summary>
		private int m_suppressDepth;
		#endregion

		#region ITargetCalculator implementation
		/// <summary>
		/// Calculate the target of the given type
		/// </summary>
		/// <param name="earside">earside for which to calculate the target</param>
		/// <param name="fittingCurveType">Type of fitting curve</param>
		/// <param name="inputLevel">IR input level for IR... targets, otherwise it's to be ignored. 0 indicates, that the IdealRef value shall be used as input level</param>
		/// <returns>Calculated target points in dB SPL</returns>
		public abstract IList<FittingPoint> CalculateTarget( Earside earside, FittingCurveType fittingCurveType, int inputLevel = 0 );

		#region Common properties
		public virtual FittingPrescriptionType FittingType { get; protected set; }
		/// <summary>
		/// Display name derived from FittingType, so a subclass that only sets FittingType gets a
		/// matching name.
		/// </summary>
		public virtual string Name => EnumLocalizationConverter.Convert( FittingType, null );
		#endregion

		#region Version
		public virtual IList<FittingModuleType> SupportedModules => null;

		public virtual bool ValidateModule( FittingModuleType moduleType ) => true;

		public virtual string Version => null;
		#endregion

		#region Settings
		/// <summary>
		/// One slot per earside, indexed by the int that ToEarside maps to an Earside;
		/// UpdateHearingAidSetting keeps it in step with FittingSettings.
		/// </summary>
		readonly HearingAidSettings[] m_hearingAidSettings = new HearingAidSettings[2];

		public BaseTargetCalculator( IList<FittingCurveType> supportedCurveTypes )
		{
			m_supportedCurveTypes = supportedCurveTypes;
		}

		public virtual ISettings Settings
		{
			get => m_settings;
			set
			{
				if ( m_settings == value )
				{
					return;
				}

				// Handlers are detached from the old object before the swap, so that object no
				// longer triggers updates on this calculator.
				if ( m_settings != null )
				{
					( m_settings as PropertyChangeHelper ).PropertyChanged -= OnSettingsPropertyChanged;
					m_settings.FittingClientSettings.PropertyChanged -= OnFittingClientSettingsPropertyChanged;
					m_settings.FittingOutputSettings.PropertyChanged -= OnFittingOutputSettingsPropertyChanged;
				}

				// The explicit cast requires value to be a FittingSettings or null; any other
				// ISettings throws InvalidCastException.
				m_settings = ( FittingSettings )value;

				if ( m_settings != null )
				{
					( m_settings as PropertyChangeHelper ).PropertyChanged += OnSettingsPropertyChanged;
					m_settings.FittingClientSettings.PropertyChanged += OnFittingClientSettingsPropertyChanged;
					m_settings.FittingOutputSettings.PropertyChanged += OnFittingOutputSettingsPropertyChanged;
				}

				// Runs before UpdateTargets, so the hearing-aid slots already hold the new
				// settings' objects when targets are recomputed.
				UpdateHearingAidSetting();

				if ( !IsSuppressed )
				{
					UpdateTargets();
				}
			}
		}

		/// <summary>
		/// Typed view that reads through the virtual Settings, so a subclass that overrides
		/// Settings changes what this returns; the getter yields null for anything that is not a
		/// FittingSettings.
		/// </summary>
		public FittingSettings FittingSettings
		{
			get => Settings as FittingSettings;
			set => Settings = value;
		}

		protected HearingAidSettings GetHearingAidSettings( Earside earside ) => FittingSettings?.GetHearingAidSettings( earside );
		#endregion // Settings

		#region Dataset
		public virtual IDataSet DataSet
		{
			get => m_dataSet;
			set
			{
				// A non-AudiometryDataSet value becomes null here: it is ignored if the field is
				// already null, and otherwise it clears the field and triggers an update.
				AudiometryDataSet audiometryDataSet = value as AudiometryDataSet;
				if ( m_dataSet == audiometryDataSet )
				{
					return;
				}

				m_dataSet = audiometryDataSet;

				if ( !IsSuppressed )
				{
					UpdateTargets();
				}
			}
		}
		#endregion // Dataset

		#region Transducer
		public virtual ITransducer Transducer { get; set; }
		#endregion

		/// <summary>
		/// Set the real ear unaided gain in dBHL
		/// </summary>
		/// <param name="earside">earside to handle</param>
		/// <param name="reug">Real ear unaided gain</param>
		/// <returns>true, if the value could be set, otherwise false</returns>
		public virtual bool SetReug( Earside earside, IList<GainPoint> reug ) => false;

		/// <summary>
		/// Set the real ear coupler difference in dB
		/// </summary>
		/// <param name="earside">earside to handle</param>
		/// <param name="recd">Real ear coupler difference</param>
		/// <returns>true, if the value could be set, otherwise false</returns>
		public virtual bool SetRecd( Earside earside, IList<GainPoint> recd ) => false;

		#region Helper methods
		/// <summary>
		/// Both overloads ask the data set for the ear's common Threshold curve; this one uses the
		/// Transducer property, and both return null when no data set is present.
		/// </summary>
		protected virtual AudiometryCurveData GetCommonAudiogram( Earside earside ) => m_dataSet?.GetCommonAudiogram( earside, Transducer, ThresholdType.Threshold );

		protected AudiometryCurveData GetCommonAudiogram( Earside earside, ITransducer transducer ) => m_dataSet?.GetCommonAudiogram( earside, transducer, ThresholdType.Threshold );

		#region Extend and validate
		/// <summary>
		/// Resamples points onto requiredFreqs. Fewer than three points, or no required list, gives
		/// null. An exact, in-order frequency match returns the same list instance. Anything else,
		/// even the same frequencies in another order, is rebuilt by interpolating at each required
		/// frequency; for example, points at 500, 1000 and 2000 with required {500, 750, 1000,
		/// 2000} yield four new tuples.
		/// </summary>
		protected IList<(int freq, double level)> EnsureRequiredPoints( IList<(int freq, double level)> points, int[] requiredFreqs )
		{
			// No points, too few points, unknown points
			if ( points == null || points.Count < 3 || requiredFreqs == null )
			{
				return null;
			}

			// Check all frequencies exist
			if ( points.Count == requiredFreqs.Length )
			{
				if ( requiredFreqs.SequenceEqual( points.Select( p => p.freq ) ) )
				{
					return points;
				}
			}

			LogInterpolator interpolator = new( points.Select( p => p.freq ).ToArray(), points.Select( p => p.level ).ToArray() );
			IList<(int freq, double level)> result = new List<(int freq, double level)>();

			foreach ( int freq in requiredFreqs )
			{
				result.Add( ( freq, interpolator[freq] ) );
			}

			return result;
		}

		/// <summary>
		/// Ensures every required frequency has a threshold whose status allows fitting. It returns
		/// curveData unchanged when that already holds, a cloned curve with added points when the
		/// gaps can be filled, or null when they cannot.
		/// </summary>
		protected AudiometryCurveData EnsureRequiredThresholds( AudiometryCurveData curveData, int[] requiredFreqs, bool interpolate = true )
		{
			if ( curveData == null )
			{
				return null;
			}

			// Only usable points count, both for the presence check and as interpolation input;
			// unusable points stay in the curve that is returned.
			var validCurveData = curveData.Where( p => p.Status.CanUseForFitting() ).ToList();

			// Check all frequencies exist
			if ( !requiredFreqs.Any( f => !validCurveData.Any( p => p.Frequency == f ) ) )
			{
				return curveData;
			}

			// At least two usable points are needed before anything is filled in.
			if ( validCurveData.Count < 2 )
			{
				return null;
			}

			if ( interpolate )
			{
				// At least one is missing, so calculate them by interpolation
				LogInterpolator interpolator = new( validCurveData.Select( p => p.Frequency ).ToArray(), validCurveData.Select( p => p.Level ).ToArray() );

				curveData = ( AudiometryCurveData )curveData.Clone();
				foreach ( var f in requiredFreqs )
				{
					// Presence is tested against the whole curve, so a required frequency that
					// exists only with an unusable status gets no interpolated point, and the
					// final check then returns null.
					if ( !curveData.Any( p => p.Frequency == f ) )
					{
						curveData.Add( new AudiometryDataPoint( f, interpolator[f], AudStatus.OK ) );
					}
				}
			}
			else
			{
				// Mask any missing frequency: Set missing frequency to 999 dB HL
				curveData = ( AudiometryCurveData )curveData.Clone();
				foreach ( var f in requiredFreqs )
				{
					// Each required frequency receives its usable point from validCurveData, or
					// the placeholder level with status OK when there is none.
					var point = validCurveData.FirstOrDefault( p => p.Frequency == f );
					if ( point != null )
					{
						curveData.Add( point );
					}
					else
					{
						curveData.Add( new AudiometryDataPoint( f, 999, AudStatus.OK ) );
					}
				}
			}

			// Final guard: every required frequency must now have a usable point, otherwise the
			// result is null.
			if ( requiredFreqs.Any( f => !curveData.Any( p => p.Frequency == f && p.Status.CanUseForFitting() ) ) )
			{
				return null;
			}

			return curveData;
		}
		#endregion

		/// <summary>
		/// Adds the redd gain, interpolated at each threshold frequency, to the threshold level;
		/// for example, a 40 dB threshold at 1000 Hz and a redd entry of 5 dB at 1000 Hz give a
		/// point of 45. Thresholds outside the range from the first to the last redd frequency are
		/// dropped, which relies on redd being in ascending frequency order. Null or empty input
		/// returns null.
		/// </summary>
		protected IList<FittingPoint> MakeSplAudiogram( AudiometryCurveData curveData, IList<GainPoint> redd )
		{
			if ( curveData == null || curveData.Count == 0 ||
				 redd == null || redd.Count == 0 )
			{
				return null;
			}

			IList<FittingPoint> result = new List<FittingPoint>();
			LogInterpolator interpolator = new( redd.Select( p => ( double )p.Frequency ).ToArray(), redd.Select( p => p.Gain ).ToArray() );

			foreach ( var dataPoint in curveData )
			{
				if ( dataPoint.Frequency >= redd.First().Frequency &&
					 dataPoint.Frequency <= redd.Last().Frequency )
				{
					result.Add( new FittingPoint( dataPoint.Frequency, dataPoint.Level + interpolator[dataPoint.Frequency] ) );
				}
			}

			return result;
		}

		public virtual IList<FittingCurveType> SupportedCurveTypes
		{
			get => m_supportedCurveTypes;
			protected set => m_supportedCurveTypes = value;
		}

		/// <summary>
		/// Interpolates the gain of list at freq, reading list through index accessors instead of
		/// building arrays as the other helpers do.
		/// </summary>
		protected double GetLevel( IList<GainPoint> list, int freq ) => LogInterpolator.CalculateY( freq,
																										() => list.Count,
																										( i ) => list[i].Frequency,
																										( i ) => list[i].Gain );

		/// <summary>
		/// Returns numberOfChannels - 1 crossover frequencies spaced by a constant ratio between
		/// sqrt(20000) ≈ 141.4 and sqrt(80000000) ≈ 8944.3, with both ends excluded. With two
		/// channels, baseFactor = (8944.3 / 141.4)^(1/2) ≈ 7.95, and the single crossover is 141.4
		/// × 7.95 ≈ 1124.7. One channel gives an empty list, or just 0 when includeZero is set.
		/// </summary>
		protected IList<double> CalcXOverFrequencies( Earside earside, int? channelCount = null, bool includeZero = false )
		{
			HearingAidSettings hearingAidSettings = FittingSettings?.GetHearingAidSettings( earside );

			// channelCount overrides the ear's NumberOfChannels, and missing settings fall back to
			// 1; values below 1 are raised to 1, which keeps the exponent 1/numberOfChannels
			// finite.
			int numberOfChannels = Math.Max( 1, channelCount ?? ( hearingAidSettings?.NumberOfChannels ?? 1 ) );
			IList<double> result = new List<double>();

			if ( includeZero )
			{
				result.Add( 0 );
			}

			double upperFrequency = Math.Sqrt( 20000 );
			double baseFactor = Math.Pow( Math.Sqrt( 80000000 ) / upperFrequency, 1.0 / numberOfChannels );

			for ( int i = 1; i < numberOfChannels; i++ )
			{
				result.Add( upperFrequency * Math.Pow( baseFactor, i ) );
			}

			return result;
		}

		/// <summary>
		/// Recalculation hook, empty here. The base always calls it without arguments, so
		/// changedCurves is null for every base trigger.
		/// </summary>
		protected virtual void UpdateTargets( IList<FittingCurveType> changedCurves = null )
		{
		}

		/// <summary>
		/// Reacts only to ModuleType, which updates targets through OnSettingsChanged, and to
		/// replacement of the left or right hearing-aid settings, which rebinds the slots without
		/// updating targets; other property names are ignored.
		/// </summary>
		void OnSettingsPropertyChanged( object sender, PropertyChangedEventArgs args )
		{
			bool settingsModuleChanged = false;
			bool hasUpdatedHearingAidSettings = false;

			switch ( args.PropertyName )
			{
				case nameof( FittingSettings.ModuleType ):
					settingsModuleChanged = true;
					break;

				case nameof( FittingSettings.LeftHearingAidSettings ):
				case nameof( FittingSettings.RightHearingAidSettings ):
					hasUpdatedHearingAidSettings = true;
					break;
			}

			if ( hasUpdatedHearingAidSettings )
			{
				UpdateHearingAidSetting();
			}

			if ( settingsModuleChanged )
			{
				OnSettingsChanged( args.PropertyName );
			}
		}

		/// <summary>
		/// Any change on the output settings counts as a settings change.
		/// </summary>
		void OnFittingOutputSettingsPropertyChanged( object sender, PropertyChangedEventArgs args ) => OnSettingsChanged( args.PropertyName );

		/// <summary>
		/// Is called whenever the settings were changed
		/// 
		/// This method updates the targets.
		/// 
		/// Override this to implement extraordinary behaviour
		/// </summary>
		protected virtual void OnSettingsChanged( string propertyName = null )
		{
			if ( IsSuppressed )
			{
				return;
			}

			UpdateTargets();
		}

		/// <summary>
		/// Follows the same suppression rule as OnSettingsChanged; being a separate virtual, it
		/// lets an override treat client changes differently.
		/// </summary>
		protected virtual void OnClientChanged()
		{
			if ( IsSuppressed )
			{
				return;
			}

			UpdateTargets();
		}

		protected virtual void OnHearingAidSettingsChanged( string propertyName )
		{
			if ( IsSuppressed )
			{
				return;
			}

			UpdateTargets();
		}

		void OnFittingClientSettingsPropertyChanged( object sender, PropertyChangedEventArgs args )
		{
			// Every client property except FittingAge triggers an update.
			if ( !string.Equals( args.PropertyName, nameof( FittingClientSettings.FittingAge ) ) )
			{
				OnClientChanged();
			}
		}

		void OnFittingHearingAidSettingsPropertyChanged( object sender, PropertyChangedEventArgs args )
		{
			var hearingAidSettings = sender as HearingAidSettings;

			if ( hearingAidSettings == null )
			{
				return;
			}

			// Properties that the settings object reports through IgnoreTargets do not trigger an
			// update.
			if ( hearingAidSettings.IgnoreTargets( args.PropertyName ) )
			{
				return;
			}

			OnHearingAidSettingsChanged( args.PropertyName );
		}

		/// <summary>
		/// Refreshes both slots through ReplaceProperty with the earside's current object from
		/// FittingSettings (null when there are no settings), passing
		/// OnFittingHearingAidSettingsPropertyChanged as the handler; Dispose makes the same call
		/// with null.
		/// </summary>
		protected virtual void UpdateHearingAidSetting()
		{
			for ( int i = 0; i < m_hearingAidSettings.Length; i++ )
			{
				ReplaceProperty( FittingSettings?.GetHearingAidSettings( i.ToEarside() ),
								 ref m_hearingAidSettings[i],
								 OnFittingHearingAidSettingsPropertyChanged );
			}
		}
		#endregion
		#endregion

		#region ITargetCalculator implementation
		public event Action<IList<FittingCurveType>> TargetsUpdated;

		/// <summary>
		/// True only while TargetsUpdated has subscribers.
		/// </summary>
		protected bool CanInvokeTargetsUpdated => TargetsUpdated != null;

		protected void InvokeTargetsUpdated( IList<FittingCurveType> curves )
		{
			TargetsUpdated?.Invoke( curves );
		}

		#region Problem
		public Exception LastException
		{
			get => m_lastException;
			set => SetProperty( value, ref m_lastException );
		}
		#endregion

		#region ISuppressable implementation
		/// <summary>
		/// Calls nest, so each Suppress(true) needs a matching Suppress(false). Calling
		/// Suppress(true) twice and then Suppress(false) once leaves the depth at 1 and still
		/// suppressed; the second release reaches 0 and, if updateOnRelease is set, runs
		/// OnUnsuppressed. A release at depth 0 does nothing, and updateOnRelease matters only on
		/// the outermost release.
		/// </summary>
		public void Suppress( bool suppress, bool updateOnRelease = true )
		{
			if ( suppress )
			{
				m_suppressDepth++;
				return;
			}

			if ( m_suppressDepth > 0 )
			{
				m_suppressDepth--;
				if ( m_suppressDepth == 0 )
				{
					if ( updateOnRelease )
					{
						OnUnsuppressed();
					}
				}
			}
		}

		public bool IsSuppressed => m_suppressDepth > 0;

		/// <summary>
		/// Catches up on changes skipped while suppressed by recomputing the targets once.
		/// </summary>
		public virtual void OnUnsuppressed() => UpdateTargets();
		#endregion

		#region IDisposable implementation
		/// <summary>
		/// Detaches the same three handlers that the Settings setter attached, then clears both
		/// hearing-aid slots.
		/// </summary>
		public virtual void Dispose()
		{
			if ( m_settings != null )
			{
				( m_settings as PropertyChangeHelper ).PropertyChanged -= OnSettingsPropertyChanged;
				m_settings.FittingClientSettings.PropertyChanged -= OnFittingClientSettingsPropertyChanged;
				m_settings.FittingOutputSettings.PropertyChanged -= OnFittingOutputSettingsPropertyChanged;
			}

			for ( int i = 0; i < m_hearingAidSettings.Length; i++ )
			{
				ReplaceProperty( null, ref m_hearingAidSettings[i], OnFittingHearingAidSettingsPropertyChanged );
			}
		}
		#endregion
		#endregion
	}
}
