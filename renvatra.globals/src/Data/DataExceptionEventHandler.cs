/*
 * Handler type of IDataConnection.ExceptionHandlers, receiving DataExceptionEventArgs.
 */
namespace RENVATRA.Data
{
	public delegate void DataExceptionEventHandler(object sender, DataExceptionEventArgs e);
}
