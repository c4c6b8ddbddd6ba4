/*
 * Runs an export from an ExportSetting and can stop it; GetExportingInfo returns an ExportingInfo
 * on demand, and StatusChanged is raised as status changes. IExporterController creates exporters.
 */
using System;

namespace SmartMovie
{
    public interface IExporter
    {
        void Export(ExportSetting setting);
        void Stop();
        ExportingInfo GetExportingInfo();

        event EventHandler<EventArgs> StatusChanged;
    }

    public interface IExporterController : IPublicInterface
    {
        IExporter CreateExporter();
    }
}
