using System;
using System.Threading;

namespace CyveDex
{
	/// <summary>
	/// Records one change to a class: its version, date, author and description
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class ChangeRecordAttribute : Attribute
	{
		private string version;
		private string date;
		private string author;
		private string description;

		/// <summary>
		/// Creates a change record
		/// </summary>
		/// <param name="Version">Version the change was made in</param>
		/// <param name="Date">Date of the change</param>
		/// <param name="Author">Who made the change</param>
		/// <param name="Description">What was changed</param>
		public ChangeRecordAttribute(string Version, string Date, string Author, string Description)
		{
			version = Version;
			date = Date;
			author = Author;
			description = Description;
		}

		/// <summary>
		/// Gets the version the change was made in
		/// </summary>
		public string Version
		{
			get {return version;}
		}

		/// <summary>
		/// Gets the date of the change
		/// </summary>
		public string Date
		{
			get {return date;}
		}

		/// <summary>
		/// Gets who made the change
		/// </summary>
		public string Author
		{
			get {return author;}
		}

		/// <summary>
		/// Gets what was changed
		/// </summary>
		public string Description
		{
			get {return description;}
		}
	}

	/// <summary>
	/// Holds the copyright notice of a class
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class CopyrightAttribute : Attribute
	{
		private string text;

		/// <summary>
		/// Creates a copyright notice
		/// </summary>
		/// <param name="Text">Text of the notice</param>
		public CopyrightAttribute(string Text)
		{
			text = Text;
		}

		/// <summary>
		/// Gets the text of the notice
		/// </summary>
		public string Text
		{
			get {return text;}
		}
	}

	/// <summary>
	/// Holds the project a class was written for
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class ReferenceAttribute : Attribute
	{
		/// <summary>
		/// Gets or sets the project number
		/// </summary>
		public string ProjectNumber;

		/// <summary>
		/// Gets or sets the project name
		/// </summary>
		public string ProjectName;
	}

	/// <summary>
	/// Asks for the object known by a name; returns null when none is found
	/// </summary>
	public delegate object ObjectSearchEventHandler(string Name);

	/// <summary>
	/// A timer shared by many controls: raises UpdateEvent every interval from its own thread
	/// </summary>
	public class EventPool
	{
		/// <summary>
		/// Handler of the UpdateEvent
		/// </summary>
		public delegate void UpdateEventHandler();

		/// <summary>
		/// Raised every interval on the timer thread
		/// </summary>
		public event UpdateEventHandler UpdateEvent;

		private int interval;

		/// <summary>
		/// Creates the pool and starts its timer thread
		/// </summary>
		/// <param name="Interval">Milliseconds between updates</param>
		public EventPool(uint Interval)
		{
			interval = (int)Interval;
			Thread timerThread = new Thread(new ThreadStart(Run));
			// A background thread does not keep the program alive once its windows are closed.
			timerThread.IsBackground = true;
			timerThread.Start();
		}

		// The timer thread's loop
		private void Run()
		{
			while (true)
			{
				Thread.Sleep(interval);
				UpdateEventHandler handler = UpdateEvent;
				if (handler != null)
					handler();
			}
		}
	}
}
