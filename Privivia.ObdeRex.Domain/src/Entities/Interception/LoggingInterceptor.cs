/*
 * Castle DynamicProxy interceptor that runs the intercepted call and logs any exception it throws
 * through Logger before rethrowing it to the caller.
 */
using Castle.DynamicProxy;
using System;

namespace Privivia.ObdeRex.Domain.Entities.Interception
{
	public class LoggingInterceptor : InterceptorBase, IInterceptor
	{
		public void Intercept(IInvocation invocation)
		{
			if (!CanIntercept(invocation))
			{
				invocation.Proceed();
			}

			try
			{                
                invocation.Proceed();
			}
			catch (Exception ex)
			{
				Logger.Error(ex.ToString());
				throw;
			}
		}
	}
}
