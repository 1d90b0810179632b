/*
 * Wraps a string for data binding: setting Value raises a property-change notification and then
 * passes the whole instance to an owner-supplied callback. IsAlternate and ShowBluePrint only
 * notify.
 */
using System;
using System.Windows;

namespace Docker.WPF
{
	public class EditableString : BindableBase
	{
		private readonly Action<EditableString> _onChange;
		private string _value;
		private bool _isAlternate;
		private Visibility _showBluePrint;

		public EditableString() : this(null)
		{
		}

		public EditableString(Action<EditableString> onChange)
		{
			// A no-op lambda replaces a null callback, so Value's setter can always invoke it
			// without a null check.
			_onChange = onChange ?? (o => { });
		}

		public string Value
		{
			get { return _value; }
			set
			{
				_value = value;
				// Notification and callback fire on every assignment, even when the new value
				// equals the old one.
				OnPropertyChanged();
				_onChange(this);
			}
		}

		public bool IsAlternate
		{
			get { return _isAlternate; }
			set
			{
				_isAlternate = value;
				OnPropertyChanged();
			}
		}

		public Visibility ShowBluePrint
		{
			get { return _showBluePrint; }
			set
			{
				_showBluePrint = value;
				OnPropertyChanged();
			}
		}
	}
}
