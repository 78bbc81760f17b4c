/*
 * Event message classes share one set of string fields from GlobalEventMessageBase, and each
 * subclass's constructor sets MessageType to its own two-letter code. The type is set when the
 * object is built but stays writable afterward. ComOrgFileMessage, GuideMessage and KillOrgMessage
 * derive from MedicalOrgMessageBase, so they also carry a ShortCode.
 */
namespace Horizon.Business.Models
{
    public class GlobalEventMessageBase : IGlobalEventMessage
    {
        public string MessageType { get; set; }
        public string MessageAction { get; set; }
        public string Summary { get; set; }
        public string Message { get; set; }
        public string Content { get; set; }
    }

    /// <summary>
    /// Adds ShortCode to the shared fields, so its subclasses can be handled through
    /// IMedicalOrgMessage.
    /// </summary>
    public class MedicalOrgMessageBase : GlobalEventMessageBase, IMedicalOrgMessage
    {
        public string ShortCode { get; set; }
    }

    public class CalculatorMessage : GlobalEventMessageBase
    {
        public CalculatorMessage() : base()
        {
            // The code is assigned after the base constructor runs, so an object initializer that
            // sets MessageType replaces it.
            this.MessageType = "CA";
        }
    }

    public class GradeMessage : GlobalEventMessageBase
    {
        public GradeMessage() : base()
        {
            this.MessageType = "GR";
        }
    }

    public class PracticeAreaMessage : GlobalEventMessageBase
    {
        public PracticeAreaMessage() : base()
        {
            this.MessageType = "PA";
        }
    }

    public class ProfessionMessage : GlobalEventMessageBase
    {
        public ProfessionMessage() : base()
        {
            this.MessageType = "PR";
        }
    }

    public class ComCoreFileMessage : GlobalEventMessageBase
    {
        public ComCoreFileMessage() : base()
        {
            this.MessageType = "CF";
        }
    }

    public class ComOrgFileMessage : MedicalOrgMessageBase
    {
        public ComOrgFileMessage() : base()
        {
            this.MessageType = "MF";
        }
    }

    public class GuideMessage : MedicalOrgMessageBase
    {
        public GuideMessage() : base()
        {
            this.MessageType = "GU";
        }
    }

    public class KillOrgMessage : MedicalOrgMessageBase
    {
        public KillOrgMessage() : base()
        {
            this.MessageType = "KO";
        }
    }
}
