/*
 * Base for Castle DynamicProxy interceptors; its Logger falls back to NullLogger.Instance whenever
 * it is unset or set to null, so derived classes can log without null checks.
 */
using Castle.Core.Logging;
using Castle.DynamicProxy;
using System.Collections.Generic;

namespace Privivia.ObdeRex.Domain.Entities.Interception
{
	public abstract class InterceptorBase
	{
		private ILogger _logger;

		public ILogger Logger
		{
			get
			{
				return _logger ?? (_logger = NullLogger.Instance);
			}
			set
			{
				_logger = value;
			}
		}

		public List<string> RegexSelector { get; set; }
			

		/// <summary>
		/// Restrict intercepting to certain domains, plugins etc.
		/// </summary>
		protected bool CanIntercept(IInvocation invocation)
		{
            return true;
        }
	}
}
