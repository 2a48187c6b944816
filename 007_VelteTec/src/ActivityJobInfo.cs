/*
 * Holds one activity job's details as five read-write properties over plain backing fields: job
 * number, description, event ID and status as strings, plus a start time. Nothing is validated or
 * derived; the strings stay null and StartTime stays DateTime.MinValue until assigned.
 */
using System;
using System.Management.Instrumentation;

public class ActivityJobInfo 
{
	/// <summary>
	/// Leaves all fields at their defaults.
	/// </summary>
	public ActivityJobInfo()
	{
	}

    private string _jobNum;
    public string JobNum
    {
        get
        {
            return _jobNum;
        }
        set
        {
            _jobNum = value;
        }
    }

    private string _description;
    public string Description
    {
        get
        {
            return _description;
        }
        set
        {
            _description = value;
        }
    }

    private string _eventid;
    public string EventID
    {
        get
        {
            return _eventid;
        }
        set
        {
            _eventid = value;
        }
    }
    
    private string _status;
    public string Status
    {
        get
        {
            return _status;
        }
        set
        {
            _status = value;
        }
    }

    private DateTime _startTime;
    public DateTime StartTime
    {
        get
        {
            return _startTime;
        }
        set
        {
            _startTime = value;
        }
    }

}
