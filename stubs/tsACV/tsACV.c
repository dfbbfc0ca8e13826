/* Stand-in for tsACV.dll, the native activation-code check that zenneLin calls.
   It is a licence check: this stand-in refuses every code (always 0), so no code is ever valid. */
int ValidateActivationCode(const char *registrationName, const char *screenName,
                           const char *numUses, char *activationCode)
{
    (void)registrationName; (void)screenName; (void)numUses; (void)activationCode;
    return 0;
}
