namespace BOQt3jsw9e0CE09sEKZ
{
    public enum FileKind
    {
        File,
        Directory
    }
}
