namespace PRIBEREN.Model.Application
{
    public enum Language
    {
        En,
        De,
        Fr,
        Es,
        It,
        Nl,
        Pl,
        Ru,
        Cn,
        Cz,
        Ro,
        Bg,
    }
}
