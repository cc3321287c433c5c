/*
 * Extension for the XAF application builder that registers the XPO update-script module and
 * returns the same builder so calls can be chained.
 */
using DevExpress.ExpressApp;

namespace DevExpress.ExpressApp.ApplicationBuilder {
    // An alternative Xpo module builder
    public static class QuareRixUpdateScriptsModuleBuilderExtensions {
        public static IModuleBuilder<TBuilder> AddQuareRixUpdateScriptsModuleXpo<TBuilder>(this IModuleBuilder<TBuilder> builder) where TBuilder : IApplicationBuilder<TBuilder> {
            builder.Add<QuareRix.UpdateScripts.Xpo.QuareRixUpdateScriptsModuleXpo>();
            return builder;
        }
    }
}
