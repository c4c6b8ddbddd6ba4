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
                String	r = "Exporter Controller";
                return r;
                }
        }
        public virtual IExporter	CreateExporter()
            {
                
                Exporter	ret = null;
                {
                    ret = new Exporter();
                }
                
                IExporter	d = ret;
                return d;
                }
    }
}
