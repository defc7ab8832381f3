/*
 * Holds one sync log entry for data binding, where Company and RecordType combine into a read-only
 * Header and the setters raise PropertyChanged so bound views refresh.
 */
using System;
using System.ComponentModel;

namespace Evtetro.WMS.Sync.Model
{
	public class Sync100Log : INotifyPropertyChanged
	{
		private string _company;

		private string _recordType;

		private string _detail;

		public event PropertyChangedEventHandler PropertyChanged;

		public string Company
		{
			get { return _company; }
			set
			{
				_company = value;
				// Announces Header rather than Company, since the Header text is built from this
				// value.
				OnPropertyChanged("Header");
			}
		}

		public string RecordType
		{
			get { return _recordType; }
			set
			{
				_recordType = value;
				OnPropertyChanged("Header");
			}
		}

		public string Header
		{
			get { return $"Company: {Company} Type: {RecordType}"; }
		}

		public string Detail
		{
			get { return _detail; }
			set
			{
				_detail = value;
				OnPropertyChanged("Detail");
			}
		}

		public DateTime StartTime { get; private set; }

		public Sync100Log()
		{
			// Set once, in local time, at construction; the private setter keeps it fixed
			// afterwards.
			StartTime = DateTime.Now;
		}

		private void OnPropertyChanged(string propertyName = null)
		{
			// Copying to a local means a handler removed between the null check and the call
			// cannot cause a null invocation.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
