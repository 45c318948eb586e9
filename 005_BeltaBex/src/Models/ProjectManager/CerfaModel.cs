/*
 * Holds a flat set of string properties for a form-like record, split by prefix into a Part group
 * and a Pers group. Each property stores its value in a private field and raises change
 * notifications through SetProperty, so bound views refresh when a value is edited. Nothing is
 * validated, parsed or converted: values such as Partddob or Perssiret are kept exactly as
 * assigned, and the properties do not depend on one another.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace BeltaBex.Models.ProjectManager;

public class CerfaModel : ObservableObject
{
    /// <summary>
    /// No field has an initializer, so a new instance reports null for every property until it is
    /// assigned. Bindings and callers must allow for null as well as empty strings.
    /// </summary>
    private string _partcom;
    private string _partcoun;
    private string _partcp;
    private string _partdcom;
    private string _partddept;
    private string _partddeptnum;
    private string _partddob;
    private string _partemail;
    private string _partlieu;
    private string _partname;
    private string _partnum;
    private string _partsurname;
    private string _parttel;
    private string _partvoie;
    private string _persdenom;
    private string _persname;
    private string _persrais;
    private string _perssiret;
    private string _perssurname;
    private string _perstype;

    /// <summary>
    /// Every setter follows this pattern. SetProperty compares the old and new strings with the
    /// default string equality, which is ordinal. It raises PropertyChanging and PropertyChanged
    /// only on a real change, so assigning "A" twice notifies once.
    /// </summary>
    public string Partcom
    {
        get => _partcom;
        set => SetProperty(ref _partcom, value);
    }

    public string Partcoun
    {
        get => _partcoun;
        set => SetProperty(ref _partcoun, value);
    }

    public string Partcp
    {
        get => _partcp;
        set => SetProperty(ref _partcp, value);
    }

    public string Partdcom
    {
        get => _partdcom;
        set => SetProperty(ref _partdcom, value);
    }

    public string Partddob
    {
        get => _partddob;
        set => SetProperty(ref _partddob, value);
    }

    //Département de naissance
    public string Partddept
    {
        get => _partddept;
        set => SetProperty(ref _partddept, value);
    }

    /// <summary>
    /// This value is stored separately from Partddept. Setting one neither updates the other nor
    /// raises a notification for it, so callers must keep the pair consistent themselves.
    /// </summary>
    public string Partddeptnum
    {
        get => _partddeptnum;
        set => SetProperty(ref _partddeptnum, value);
    }

    public string Partemail
    {
        get => _partemail;
        set => SetProperty(ref _partemail, value);
    }

    public string Partlieu
    {
        get => _partlieu;
        set => SetProperty(ref _partlieu, value);
    }

    public string Partname
    {
        get => _partname;
        set => SetProperty(ref _partname, value);
    }

    public string Partnum
    {
        get => _partnum;
        set => SetProperty(ref _partnum, value);
    }

    public string Partsurname
    {
        get => _partsurname;
        set => SetProperty(ref _partsurname, value);
    }

    public string Parttel
    {
        get => _parttel;
        set => SetProperty(ref _parttel, value);
    }

    public string Partvoie
    {
        get => _partvoie;
        set => SetProperty(ref _partvoie, value);
    }

    /// <summary>
    /// The Pers properties share no state with the Part properties. Clearing one group leaves the
    /// other untouched.
    /// </summary>
    public string Persdenom
    {
        get => _persdenom;
        set => SetProperty(ref _persdenom, value);
    }

    public string Persname
    {
        get => _persname;
        set => SetProperty(ref _persname, value);
    }

    public string Persrais
    {
        get => _persrais;
        set => SetProperty(ref _persrais, value);
    }

    public string Perssiret
    {
        get => _perssiret;
        set => SetProperty(ref _perssiret, value);
    }

    public string Perssurname
    {
        get => _perssurname;
        set => SetProperty(ref _perssurname, value);
    }

    public string Perstype
    {
        get => _perstype;
        set => SetProperty(ref _perstype, value);
    }
}
