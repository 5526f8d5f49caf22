/*
 * Builds one shared settings object on first use of Instance. Its constructor sets up log4net from
 * the application's XML configuration, takes a logger named after CalculateEngine and reads the
 * CalculationCorePath app setting. The private helpers read appSettings and fall back to a default
 * when a key is missing or empty.
 */
using System;
using System.Configuration;
using log4net;
using StrategyLight;

/// <summary>
/// Summary description for Config
/// </summary>
public class Config
{
    

    /// <summary>
    /// Created lazily by Instance. It stays null until the first access and is then reused for the
    /// rest of the process.
    /// </summary>
    private static Config _instance = null;
    private static readonly object _padlock = new object();
    private string _calculationCorePath;
    /// <summary>
    /// hide constructor
    /// </summary>
    private Config()
	{
        // Loads the log4net configuration before the logger is taken, so the logger is set up from
        // it.
        log4net.Config.XmlConfigurator.Configure();
        _log = log4net.LogManager.GetLogger(typeof(CalculateEngine));

        // If the setting is missing or empty, the path is the empty string.
        _calculationCorePath = GetString("CalculationCorePath", "");
	}

    public string CalculationCorePath
    {
        get { return _calculationCorePath; }
    }
    /// <summary>
    /// Static, but it is assigned only by the private constructor, so it is null until Instance has
    /// been read once.
    /// </summary>
    private static log4net.ILog _log;
    public log4net.ILog Log
    {
        get { return _log; }
    }

    private int GetInt(string key, int defValue)
    {
        string val = ConfigurationManager.AppSettings[key];
        if (val == null || val.Length == 0) {
            return defValue;
        }
        // Throws a FormatException for non-numeric text and an OverflowException for values
        // outside the int range.
        return Convert.ToInt32(val);
    }

    private int GetInt(string key, int defValue, int minValue)
    {
        int val = GetInt(key, defValue);
        // Raises values below the minimum to it. For example, a setting of 3 with minValue 5
        // returns 5.
        if (val >= minValue) {
            return val;
        }
        return minValue;
    }

    private string GetString(string key, string defValue)
    {
        string val = ConfigurationManager.AppSettings[key];
        if (val == null || val.Length == 0)
        {
            return defValue;
        }
        return val;
    }

    /// <summary>
    /// get config instance (singleton)
    /// </summary>
    public static Config Instance
    {
        get
        {
            if (_instance == null)
            {
                lock (_padlock)
                {
                    // Checked again under the lock, so two threads that both saw null do not each
                    // build an instance.
                    if (_instance == null)
                    {
                        _instance = new Config();
                    }
                }
            }
            return _instance;
        }
    }
    
}
