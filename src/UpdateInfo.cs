/*
 * Holds the state shared by the window's bindings and FlashUpdater: port name, update file path,
 * the updating flag, and a minimum, maximum and value for each of two progress ranges. Each setter
 * stores the value and raises PropertyChanged only when the new value differs. FlashUpdater writes
 * progress from a background worker thread while the window observes the same instance as its
 * DataContext.
 */
using System;
using System.ComponentModel;

namespace MelveRen {
	public class UpdateInfo : INotifyPropertyChanged {
		/// <summary>
		/// Strings start empty, not null, since the string setters call Equals on the stored value.
		/// Each progress range starts at 0 to 100 with its value at the minimum, until FlashUpdater
		/// sets the maximum to a line count.
		/// </summary>
		public UpdateInfo() {
			_updateFile = string.Empty;
			_comPort = string.Empty;
			_updating = false;
			_bootLoaderProgressMinimum = 0;
			_bootLoaderProgressMaximum = 100;
			_bootLoaderProgressValue = _bootLoaderProgressMinimum;
			_mainApplicationProgressMinimum = 0;
			_mainApplicationProgressMaximum = 100;
			_mainApplicationProgressValue = _mainApplicationProgressMinimum;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises nothing when no handler is attached.
		/// </summary>
		void notifyPropertyChanged(String text) {
			if(PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(text));
			}
		}

		public String comPort {
			get { return _comPort; }
			set {
				if(!_comPort.Equals(value)) {
					_comPort = value;
					notifyPropertyChanged(comPortName);
				}
			}
		}

		public String updateFile {
			get { return _updateFile; }
			set {
				if(!_updateFile.Equals(value)) {
					_updateFile = value;
					notifyPropertyChanged(updateFileName);
				}
			}
		}

		public Boolean updating {
			get { return _updating; }
			set {
				if(!_updating.Equals(value)) {
					_updating = value;
					notifyPropertyChanged(updatingName);
				}
			}
		}

		/// <summary>
		/// Compared with !=, so repeating the same number raises no second event. FlashUpdater adds
		/// one here per monitor S-record line sent.
		/// </summary>
		public double bootLoaderProgressValue {
			get { return _bootLoaderProgressValue; }
			set {
				if(_bootLoaderProgressValue != value) {
					_bootLoaderProgressValue = value;
					notifyPropertyChanged(bootLoaderProgressName);
				}
			}
		}

		public double mainApplicationProgressValue {
			get { return _mainApplicationProgressValue; }
			set {
				if(_mainApplicationProgressValue != value) {
					_mainApplicationProgressValue = value;
					notifyPropertyChanged(mainApplicationProgressName);
				}
			}
		}
		/// <summary>
		/// FlashUpdater sets this to the monitor image's line count before sending, replacing the
		/// default 100.
		/// </summary>
		public double bootLoaderProgressMaximum {
			get { return _bootLoaderProgressMaximum; }
			set {
				if(_bootLoaderProgressMaximum != value) {
					_bootLoaderProgressMaximum = value;
					notifyPropertyChanged(bootLoaderProgressMaximumName);
				}
			}
		}

		public double bootLoaderProgressMinimum {
			get { return _bootLoaderProgressMinimum; }
			set {
				if(_bootLoaderProgressMinimum != value) {
					_bootLoaderProgressMinimum = value;
					notifyPropertyChanged(bootLoaderProgressMinimumName);
				}
			}
		}

		public double mainApplicationProgressMaximum {
			get { return _mainApplicationProgressMaximum; }
			set {
				if(_mainApplicationProgressMaximum != value) {
					_mainApplicationProgressMaximum = value;
					notifyPropertyChanged(mainApplicationProgressMaximumName);
				}
			}
		}

		public double mainApplicationProgressMinimum {
			get { return _mainApplicationProgressMinimum; }
			set {
				if(_mainApplicationProgressMinimum != value) {
					_mainApplicationProgressMinimum = value;
					notifyPropertyChanged(mainApplicationProgressMinimumName);
				}
			}
		}


		/// <summary>
		/// Each constant must equal its property's name exactly, since bindings refresh only for
		/// the name the event carries.
		/// </summary>
		const String comPortName = "comPort";
		const string updateFileName = "updateFile";
		const string updatingName = "updating";
		const string bootLoaderProgressName = "bootLoaderProgressValue";
		const string bootLoaderProgressMaximumName = "bootLoaderProgressMaximum";
		const string bootLoaderProgressMinimumName = "bootLoaderProgressMinimum";
		const string mainApplicationProgressName = "mainApplicationProgressValue";
		const string mainApplicationProgressMaximumName = "mainApplicationProgressMaximum";
		const string mainApplicationProgressMinimumName = "mainApplicationProgressMinimum";

		String _comPort;
		String _updateFile;
		Boolean _updating;
		double _bootLoaderProgressValue;
		double _bootLoaderProgressMaximum;
		double _bootLoaderProgressMinimum;
		double _mainApplicationProgressValue;
		double _mainApplicationProgressMaximum;
		double _mainApplicationProgressMinimum;
	}
}
