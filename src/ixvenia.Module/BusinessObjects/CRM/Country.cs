/*
 * Defines a persisted country record listed under the CRM navigation group. It holds a required
 * display name and optional two- and three-letter ISO codes. Each setter goes through
 * SetPropertyValue so the session tracks the change.
 */
namespace DevExpress.Persistent.BaseImpl;

[DefaultClassOptions]
[NavigationItem("CRM")]
[XafDisplayName("Land")]
    [DefaultProperty(nameof(Name))]
    [ImageName("BO_Country")]
[Persistent("Country")]
public class Country : ixvenia.Module.Code.Common.ixveniaBaseObject
{
    public Country(Session session) : base(session) { }

    private string _Name;    
    /// <summary>
    /// An empty Name fails the required-field validation rule.
    /// </summary>
    [Persistent("Name")]
    [XafDisplayName("Name")]
    [Validation.RuleRequiredField()]
    public string Name
    {
        get { return _Name; }
        set
        {
            SetPropertyValue(nameof(Name), ref _Name, value);
        }
    }


    private string _Code2;

    /// <summary>
    /// Size(2) limits the column to two characters, the ISO 3166 alpha-2 length; Code3 below uses
    /// three for alpha-3.
    /// </summary>
    [XafDisplayName("ISO 2")]
    [Size(2)]
    [Persistent("Code2")]
    public string Code2
    {
	    get
	    {
		    return _Code2;
	    }
		    
	    set
	    {
		    SetPropertyValue(nameof(Code2), ref _Code2, value);
	    }
    }

    private string _Code3;

    [XafDisplayName("ISO 3")]
    [Size(3)]
    [Persistent("Code3")]
    public string Code3
    {
	    get
	    {
		    return _Code3;
	    }
		    
	    set
	    {
		    SetPropertyValue(nameof(Code3), ref _Code3, value);
	    }
    }
    
}
