/* Stand-in for the Windows app-activation DLL that UwpLauncher calls (LaunchApp.dll). It launches
 * nothing: it checks that the AUMID has the form PackageFamilyName!AppId, says on standard error
 * which AUMID it was asked to launch, and returns a 32-bit HRESULT. */
#include <stdint.h>
#include <stdio.h>

#define S_OK 0x00000000U
#define E_INVALIDARG 0x80070057U

uint32_t LaunchApp(const uint16_t *aumid)
{
    size_t length = 0, bang = 0, bangs = 0;
    if (aumid == NULL)
        return E_INVALIDARG;
    for (; aumid[length] != 0; length++)
        if (aumid[length] == '!')
        {
            bang = length;
            bangs++;
        }
    if (bangs != 1 || bang == 0 || bang == length - 1)
        return E_INVALIDARG;
    fputs("LaunchApp: asked to launch ", stderr);
    for (size_t i = 0; i < length; i++)
        fputc(aumid[i] < 128 ? aumid[i] : '?', stderr);
    fputc('\n', stderr);
    return S_OK;
}
