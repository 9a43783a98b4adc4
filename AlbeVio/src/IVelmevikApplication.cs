namespace AlbeVio
{
    /// <summary>
    /// The application object's interface: connection, login, version and new documents.
    /// </summary>
    public interface IVelmevikApplication
    {
        void ConnectionEx(string Username, string Password, string Databasename, string Servername);
        bool LoginEx(string Username, string Password, int Firmnum, int Firmdnmnum, int Reserved);
        bool isConnection();
        int getMajorVersion { get; }
        int getMinorVersion { get; }
        IData NewDataObject(DataObjectType DataType);
    }
}
