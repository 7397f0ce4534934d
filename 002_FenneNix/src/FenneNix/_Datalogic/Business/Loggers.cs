/*
 * Holds one shared NLog logger named ApplicationLogger and exposes it for general use.
 * LogTenantError uses it to record an exception together with the session's tenant id, the
 * exception's message and its source.
 */
using NLog;
using System;

namespace FenneNix
{
	public class Loggers
	{
		private static readonly Logger _logger = LogManager.GetLogger("ApplicationLogger");

		public static ILogger ApplicationLogger => _logger;

		public static void LogTenantError(Exception ex, SessionInfo session)
		{
			string errorMessage = string.Format(" error occured for Tenant {0}, error message {1} in module {2}", session.TenantId, ex.Message, ex.Source);
			_logger.Error(ex, errorMessage);
		}
	}
}
