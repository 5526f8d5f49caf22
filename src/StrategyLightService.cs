using System.Web;
using System.Data;
using System.Web.Services;
using StrategyLight;

/// <summary>
/// Summary description for StrategyLightService
/// </summary>
[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]

public class StrategyLightService : System.Web.Services.WebService
{

    public StrategyLightService()
    {	
	}

    /// <summary>
    /// start calculation in StrategyLight (input as DataTable)
    /// </summary>
    /// <param name="calculationCore">
    /// path and name of calculation core (workbook)
    /// (relative paths are based on the appSetting CalculationCorePath)
    /// </param> 
    /// <param name="inputData">
    /// list of data for calculation
    /// </param>
    /// <returns>
    /// output value
    /// </returns>    
    [WebMethod(Description = "Execute calculation in StrategyLight (input data as DataTable).")]
    public DataTable Execute1(string calculationCore, DataTable inputData)
    {
        // A new engine and workbook are used for each request, so no state is shared between
        // calls. A core outside CalculationCorePath, or a missing region, throws
        // CalculateException, which reaches the client as a SOAP fault.
        CalculateEngine engine = new CalculateEngine(calculationCore);
        return engine.Execute(inputData);
    }

    /// <summary>
    /// start calculation in StrategyLight (input as string)
    /// </summary>
    /// <param name="calculationCore">
    /// path and name of calculation core (workbook)
    /// (relative paths are based on the appSetting CalculationCorePath)
    /// </param> 
    /// <param name="inputData">
    /// list of data for calculation
    /// item separators are line feeds and semicolons
    /// </param>
    /// <returns>
    /// output value as string
    /// </returns>
    [WebMethod(Description = "Execute calculation in StrategyLight (input data as string).")]
    public string Execute2(string calculationCore, string inputData)
    {
        CalculateEngine engine = new CalculateEngine(calculationCore);
        // Input and output use '\n' between rows and ';' between cells. Numeric items are passed
        // as numbers and empty items as blanks.
        return engine.Execute(inputData);
    }

}
