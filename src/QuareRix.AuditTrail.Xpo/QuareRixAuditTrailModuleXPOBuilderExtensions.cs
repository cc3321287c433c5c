/*
 * Lets an XAF application builder register the XPO audit trail module in one chained call,
 * returning the same builder.
 */
using QuareRix.AuditTrail.Xpo;

namespace DevExpress.ExpressApp.ApplicationBuilder
{
	public static class QuareRixAuditTrailModuleXPOBuilderExtensions
	{
		public static IModuleBuilder<TBuilder> AddQuareRixAuditTrailModuleXpo<TBuilder>(this IModuleBuilder<TBuilder> builder) where TBuilder : IApplicationBuilder<TBuilder>
		{
			builder.Add<QuareRixAuditTrailModuleXpo>();
			return builder;
		}
	}
}
