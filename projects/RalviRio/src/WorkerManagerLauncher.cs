using System;
using System.Drawing;
using System.Windows.Forms;
using RalviRio.Common.WorkerUI;
using RalviRio.Core;

internal sealed class WorkerManagerLauncher
{
	private IWorkerCompletionListener _host;
	private WorkerManagerUI _form;

	
	public WorkerManagerLauncher(IWorkerCompletionListener host)
	{
		if(host==null)
		{
			throw new ArgumentNullException("host");
		}

		_host=host;
	}

	public void Show()
	{
		if(_form==null)
		{
			_form=new WorkerManagerUI(_host);

			Size formSize=_form.Size;
			Rectangle desktop=Screen.PrimaryScreen.WorkingArea;
			int margin=DpiScaler.Apply(16);

			_form.StartPosition=FormStartPosition.Manual;
			_form.Location=new Point(
				desktop.Right-margin-formSize.Width,
				desktop.Bottom-margin-formSize.Height);

			_form.Disposed+=delegate
							{
								_form=null;
							};
			_form.Show();
		}
		else
		{
			_form.Show();
			if(_form.WindowState==FormWindowState.Minimized)
			{
				_form.WindowState=FormWindowState.Normal;
			}
			_form.BringToFront();
		}
	}

	#region StartTask

	/// <summary>
	/// Starts a task and displays the worker manager form.
	/// </summary>
	/// <param name="worker">The <see cref="ProfileWorker"/> that shall be run.</param>
	/// <param name="profileID">The ID of the profile for which the worker is running. Null for background tasks/workers not associated with profiles.</param>
	public void StartTask(ProfileWorker worker,long? profileID)
	{
		Show();
		_form.StartTask(worker,profileID);
	}

	#endregion

	public void RegisterRunningServerWorker(MSBinaryString serverWorkerID,long? profileID)
	{
		Show();
		_form.RegisterRunningServerWorker(serverWorkerID,profileID);
	}

	#region MainFormCloseQuery

	/// <summary>
	/// Should be called by the main form's QueryClose handler.
	/// If it returns false, the close operation should be cancelled.
	/// </summary>
	/// <returns>true if nothing prevents the form from closing,
	/// otherwise false.</returns>
	public bool MainFormCloseQuery()
	{
		if(_form==null)
		{
			// Worker manager has not been shown yet.
			return true;
		}

		if(_form.GetRunningTasksCount()==0)
		{
			// Worker manager exists, but no tasks are running.
			return true;
		}

		Show();
		return false;
	}

	#endregion

	#region PostProcessProfileStatusList

	public void PostProcessProfileStatusList(ProfileStatus[] profileStatusList)
	{
		if(_form!=null)
		{
			_form.PostProcessProfileStatusList(profileStatusList);
		}
	}

	#endregion
}
