namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// A buffer encrypter.
    /// </summary>
    public delegate byte[] BufferEncrypter(bool encrypt, byte[] data);
}
