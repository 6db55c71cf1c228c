/*
 * Abstract base of serializable screen annotations: it holds position, size and stacking order,
 * and TextBox adds font, text colour, a drop-shadow flag and the text itself. The DataContract
 * attributes fix the stored type names, so the stored form does not follow the C# class names.
 * Parent carries no DataMember.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Runtime.Serialization;

using Caliburn.PresentationFramework.Screens;
using Brarozo.Shell.Infrastructure;
using Brarozo.Shell.Infrastructure.Utilities;

namespace Brarozo.Shell.Models
{
	[DataContract (Namespace = "Brarozo.Shell.Models", Name = "Annotation")]
	abstract class Annotation
	{	    
	    protected Annotation () {}
	    
	    [DataMember]
	    public double Left { get; set; }
	    
	    [DataMember]
	    public double Top { get; set; }
	    
	    [DataMember]
	    public double Width { get; set; }
	    
	    [DataMember]
	    public double Height { get; set; }
	    
	    [DataMember]
	    public int ZIndex { get; set; }

		/// <summary>
		/// Not serialized, so a deserialized annotation has no Parent until one is assigned.
		/// </summary>
		public Screen Parent { get; set; }		
	}
	
	[DataContract (Namespace = "Brarozo.Shell.Models", Name = "TextBox")]	
	class TextBox : Annotation
	{		
	    public TextBox () : base () {}
	    
	    [DataMember]
	    public Font Font { get; set; }
	    
	    [DataMember]
	    public Color TextColor { get; set; }
	    
	    [DataMember]
	    public bool DropShadow { get; set; }
	    
	    [DataMember]
	    public string Content { get; set; }
	}	
}
