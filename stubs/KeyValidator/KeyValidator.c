/* Stand-in for the native licence validator (KeyValidator_64bit.dll): it refuses every key. */
int IsValidLicenseKey(const unsigned char *buffer)
{
    (void)buffer;
    return 0;
}
