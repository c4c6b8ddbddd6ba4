/*
 * Supplies a fixed description and hands out a new Exporter on each request, so exporters are
 * never shared.
 */
using System;
using System.Runtime.CompilerServices;
using vfcore;

using SmartMovie;

namespace SmartMovie
{
    class CExporterController : IExporterController
    {
        public virtual string	Description
        {
		    get{
                return "Exporter Controller";
                }
        }
        public virtual IExporter	CreateExporter()
            {
                return new Exporter();
                }
    }
}
