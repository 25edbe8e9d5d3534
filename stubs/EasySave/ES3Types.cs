// Stand-in for Easy Save's ES3Types namespace, which the code imports without using it: its base type only.
namespace ES3Types
{
    /// <summary>Base of Easy Save's per-type readers and writers; the project uses none.</summary>
    public abstract class ES3Type
    {
    }
}
