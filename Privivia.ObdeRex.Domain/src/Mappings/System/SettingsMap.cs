/*
 * Maps the application's single settings record to the quoted Settings table. It holds connection
 * options, display units, migration flags and modes, with two private members exposed through
 * Reveal, and a reference to the UI culture.
 */
using Privivia.ObdeRex.Domain.Entities.System;
using FluentNHibernate;
using FluentNHibernate.Mapping;
using NHibernate.Persister.Entity;
using NHibernate.SqlCommand;

namespace Privivia.ObdeRex.Domain.Mappings.System
{
    public class SettingsMap : ClassMap<MlSettings>
    {
        public SettingsMap()
        {
            // The backticks make NHibernate quote the Settings table name.
            Table("`Settings`");
            Not.LazyLoad();
            // No generator is named here, so the id strategy comes from FluentNHibernate's default
            // and no sequence is used.
            Id(_ => _.SettingsId);
            Map(_ => _.EnableTcp);
            Map(_ => _.AutoStartTcpServer);
            Map(_ => _.TcpPort);
            Map(Reveal.Member<MlSettings>("TcpAddr")).Column("TcpAddress");
            // Version is read into and written from the private _versionString field, not a public
            // property.
            Map(Reveal.Member<MlSettings>("_versionString")).Column("Version");
            Map(_ => _.ComPort);
            Map(_ => _.EnableUsb);
            Map(_ => _.EnableDtr);
            Map(_ => _.ReadBufferSize);
            Map(_ => _.SystemOfMeasurement).CustomType<int>();
            Map(_ => _.LengthMeasurement).CustomType<int>();
            Map(_ => _.UnitOfMass).CustomType<int>();
            Map(_ => _.TimeFormat).CustomType<int>();
            Map(_ => _.Terminology).CustomType<int>();
            Map(_ => _.UpdatedToGuid);
            Map(_ => _.UpdatedUniversalId);
            Map(_ => _.ObsoleteTestsIsVisible);
            Map(_ => _.DebugMode);
            Map(_ => _.AdvancedMode);
            // Cascade.None means saving settings never saves the culture; it must already exist.
            References(_ => _.UiCulture, "UiCulture").Cascade.None();
        }
    }
}
