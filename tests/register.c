/* Test data: a COM-style library whose registration succeeds and whose unregistration fails. */
int DllRegisterServer(void) { return 0; }

int DllUnregisterServer(void) { return (int)0x80004005; }
