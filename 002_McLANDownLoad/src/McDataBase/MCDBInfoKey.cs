/// <summary>
/// Keys for stored database info; key_Version holds value zero.
/// </summary>
public enum MCDBInfoKey
{
    //数据库的版本号
    key_Version,
}
