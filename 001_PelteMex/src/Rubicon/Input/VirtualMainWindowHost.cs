using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.Drawing;
using System;
using System.Drawing.Text;
using System.Threading;
using System.Timers;

namespace PelteMex.Rubicon.Input
{
	/// <summary>
	/// Main window host with no real screen: text measurement returns nothing, and the input method
	/// and main window are updated from a timer tick instead of a UI loop.
	/// </summary>
	public class VirtualMainWindowHost : MainWindowHostBase
	{
		private InputMethod _inputMethod;
		private readonly System.Timers.Timer _idleTimer;
		private readonly Func<InputMethodType, IInputHandler, Atom.Atom, InputMethod> _inputMethodFactory;
		/// <summary>
		/// Volatile because the timer thread reads it in UpdateInputMethod while
		/// SetActivityInputActive writes it under the lock.
		/// </summary>
		private volatile bool _activityOwnsInput;
		private int _idleTickRunning;

		public VirtualMainWindowHost(AppMngr appMngr)
			: this(appMngr, InputMethod.Factory, startIdleTimer: true) { }

		/// <summary>
		/// Serializes changes of input ownership between the main window's input method
		/// and an activity.
		/// </summary>
		private readonly object _ownershipLock = new object();

		/// <summary>
		/// Constructor that can skip starting the idle timer so that <see cref="OnIdle"/>
		/// can be driven manually.
		/// </summary>
		internal VirtualMainWindowHost(AppMngr appMngr,
			Func<InputMethodType, IInputHandler, Atom.Atom, InputMethod> inputMethodFactory,
			bool startIdleTimer)
			: base(appMngr)
		{
			_inputMethodFactory = inputMethodFactory ?? throw new ArgumentNullException(nameof(inputMethodFactory));
			var atomDC = new VirtualAtomDC(new NullTextMeasurementService());
			MainWindow = new MainWindow(appMngr, null, this, atomDC);
			InputType = appMngr.SettingsCache.InputMethodType;
			// A 16 ms interval gives roughly 60 idle ticks per second; Elapsed runs on a
			// thread-pool thread, not the thread that built the host.
			_idleTimer = new System.Timers.Timer(16);
			_idleTimer.Elapsed += IdleTimerTick;
			if (startIdleTimer)
			{
				_idleTimer.Start();
			}
		}

		public override PageLayout GetPageLayout(PelteMex.AppManager.DesignManager designManager)
		{
			return null;
		}

		public override InputMethod CurrentInputMethod
		{
			get
			{
				return _inputMethod;
			}
		}

		public override InputMethodType InputType
		{
			get
			{
				return CurrentInputMethod?.Type ?? default;
			}

			set
			{
				lock (_ownershipLock)
				{
					// Order matters: the new method is created, announced and targeted before the old
					// one is disposed, so the handler never points at a disposed method.
					var oldInputMethod = _inputMethod;
					if (oldInputMethod != null)
					{
						_inputMethod.Reset();
					}
					_inputMethod = _inputMethodFactory(value, null, this.MainWindow);
					InputMethodChanged?.Invoke(_inputMethod);
					_inputHandler.SetTarget(_inputMethod, MainWindow);
					_inputMethod?.Reset();
					// With no previous method the old type stays at default, so the change
					// notification fires unless the new type is also default.
					InputMethodType oldInputMethodType = default;
					if (oldInputMethod != null)
					{
						oldInputMethodType = oldInputMethod.Type;
						oldInputMethod.Dispose();
					}
					if (oldInputMethodType != value)
					{
						MainWindow.OnInputMethodChanged(oldInputMethodType, value);
					}
				}
			}
		}

		public override bool OnIdle()
		{
			UpdateInputMethod();
			if (MainWindow == null)
			{
				return false;
			}
			// TickCount is milliseconds since start and wraps after about 24.9 days; Update
			// receives it as is.
			MainWindow?.Update(Environment.TickCount);
			return false;
		}

		/// <summary>
		/// Switch exclusive input ownership between the MainWindow's input method (default) and
		/// an activity that has claimed ownership.
		/// </summary>
		internal void SetActivityInputActive(bool active)
		{
			lock (_ownershipLock)
			{
				// Repeated calls with the same value do nothing, so the reset below runs only on a
				// real hand-back.
				if (_activityOwnsInput == active)
				{
					return;
				}

				// Giving input back clears the method's target and resets it, so no half-finished
				// gesture from before the claim carries over.
				if (!active && _inputMethod != null)
				{
					_inputMethod.SetTarget(null, MainWindow);
					_inputMethod.Reset();
				}

				_activityOwnsInput = active;
			}
		}

		/// <summary>
		/// Updates the input method unless an activity owns the input.
		/// </summary>
		internal void UpdateInputMethod()
		{
			// The flag and the method are read under the lock, so ownership changes and method
			// swaps wait for an Update in progress.
			lock (_ownershipLock)
			{
				if (!_activityOwnsInput)
				{
					_inputMethod?.Update();
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			_idleTimer.Stop();
			_idleTimer.Elapsed -= IdleTimerTick;
			_idleTimer.Dispose();

			base.Dispose(disposing);
		}

		private void IdleTimerTick(object sender, EventArgs e)
		{
			if (Interlocked.CompareExchange(ref _idleTickRunning, 1, 0) != 0)
			{
				return;
			}
			try
			{
				OnIdle();
			}
			finally
			{
				Interlocked.Exchange(ref _idleTickRunning, 0);
			}
		}

		#region Private classes
		/// <summary>
		/// Stub for a host without a screen: -1 from the split methods and null measurements mean
		/// callers get no layout data.
		/// </summary>
		private class NullTextMeasurementService : ITextMeasurementService
		{
			public void CacheMeasurements(System.Collections.Generic.IEnumerable<TextMeasureRequest> measurement)
			{ }

			public int SplitAt(TextSplitRequest splitRequest)
			{ return -1; }

			public int SplitAtExact(TextSplitRequest splitRequest)
			{ return -1; }

			public bool IsCached(TextMeasureRequest measureRequest)
			{ return false; }

			public TextMeasurement MeasureText(TextMeasureRequest measureRequest)
			{ return null; }
		}

		#endregion
	}
}
