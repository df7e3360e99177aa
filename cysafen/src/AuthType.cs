namespace cysafen
{
    // The Users table's AuthType column (0 means "use the group setting", see
    // UserSet.GetAuthTypeDbValueTranslation).
    public enum AuthType
    {
        AUTH_INTERNAL_ACCOUNT = 1,
        AUTH_LDAP_ACCOUNT = 2
    }
}
