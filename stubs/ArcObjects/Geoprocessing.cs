// Plain stand-in for ArcObjects' Geoprocessing: the geoprocessor runs Dissolve_management (Geoprocessing.Dissolve.cs); for other tools Execute reports a failed job with a message.
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geoprocessing
{
    public interface IGeoProcessorResult { }
    public interface IGeoProcessorResult2 : IGeoProcessorResult { esriJobStatus Status { get; } }
    public class GeoProcessorResultClass : IGeoProcessorResult2 { public esriJobStatus Status { get; set; } }
    public interface IGeoProcessor2 { bool OverwriteOutput { get; set; } IGeoProcessorResult Execute(string name, IVariantArray parameters, ITrackCancel trackCancel); string GetMessages(ref object severity); }
    public partial class GeoProcessorClass : IGeoProcessor2
    {
        string messages = "";
        public bool OverwriteOutput { get; set; }
        public virtual IGeoProcessorResult Execute(string name, IVariantArray parameters, ITrackCancel trackCancel)
        {
            if (name == "Dissolve_management")
                return Dissolve((VarArrayClass)parameters);
            messages = "Werkzeug " + name + " ist nicht verfügbar.";
            return new GeoProcessorResultClass { Status = esriJobStatus.esriJobFailed };
        }
        /// <summary>
        /// The severity argument is ignored, so the last run's single message always comes back,
        /// where the geoprocessor returns only its messages of the given severity.
        /// </summary>
        public string GetMessages(ref object severity) { return messages; }
    }
}
