/*
 * Stand-in for Windows' MAPI32.DLL (Extended MAPI), built with gcc as libMAPI32.DLL.so beside the
 * assemblies so that Mono resolves [DllImport("MAPI32.DLL")] to it.
 *
 * It provides only the four entry points the add-in uses: MAPIInitialize, MAPIUninitialize,
 * HrGetOneProp and MAPIFreeBuffer. HrGetOneProp calls IMAPIProp::GetProps through the object's
 * vtable (IUnknown's three slots, then GetLastError, SaveChanges, GetProps), as MAPI does. The
 * object is the COM-callable wrapper of the host stand-in's managed IMAPIProp, which returns one
 * malloc'ed block holding the SPropValue array and its strings, so MAPIFreeBuffer is free().
 */
#include <stdint.h>
#include <stdlib.h>

typedef int32_t HRESULT;
typedef uint32_t ULONG;

#define S_OK 0
#define MAPI_E_NOT_FOUND ((HRESULT)0x8004010F)
#define MAPI_E_INVALID_PARAMETER ((HRESULT)0x80070057)
#define PT_ERROR 0x000A
#define PROP_TYPE(tag) ((tag) & 0xFFFF)

/* One property value: tag, padding and an 8-byte value (here a pointer or an error code). */
typedef struct SPropValue
{
    ULONG ulPropTag;
    ULONG dwAlignPad;
    union
    {
        char *lpszA;
        int32_t err;
        int64_t li;
    } Value;
} SPropValue;

/* A counted array of property tags. */
typedef struct SPropTagArray
{
    ULONG cValues;
    ULONG aulPropTag[1];
} SPropTagArray;

typedef struct IMAPIProp IMAPIProp;

/* The first slots of IMAPIProp's vtable; only GetProps is called. */
typedef struct IMAPIPropVtbl
{
    HRESULT (*QueryInterface)(IMAPIProp *self, const void *riid, void **ppv);
    ULONG (*AddRef)(IMAPIProp *self);
    ULONG (*Release)(IMAPIProp *self);
    HRESULT (*GetLastError)(IMAPIProp *self, HRESULT hResult, ULONG ulFlags, void **lppMAPIError);
    HRESULT (*SaveChanges)(IMAPIProp *self, ULONG ulFlags);
    HRESULT (*GetProps)(IMAPIProp *self, SPropTagArray *lpPropTagArray, ULONG ulFlags, ULONG *lpcValues, SPropValue **lppPropArray);
} IMAPIPropVtbl;

struct IMAPIProp
{
    const IMAPIPropVtbl *lpVtbl;
};

HRESULT MAPIInitialize(void *lpMapiInit)
{
    (void)lpMapiInit;
    return S_OK;
}

void MAPIUninitialize(void)
{
}

/*
 * Reads one property. On success *lppProp is the SPropValue (free it with MAPIFreeBuffer); a
 * property the object does not have gives MAPI_E_NOT_FOUND and *lppProp = NULL.
 */
HRESULT HrGetOneProp(IMAPIProp *lpMapiProp, ULONG ulPropTag, SPropValue **lppProp)
{
    SPropTagArray tags;
    ULONG count = 0;
    SPropValue *values = NULL;
    HRESULT hr;

    if (lppProp == NULL)
    {
        return MAPI_E_INVALID_PARAMETER;
    }
    *lppProp = NULL;
    if (lpMapiProp == NULL || lpMapiProp->lpVtbl == NULL)
    {
        return MAPI_E_INVALID_PARAMETER;
    }

    tags.cValues = 1;
    tags.aulPropTag[0] = ulPropTag;
    hr = lpMapiProp->lpVtbl->GetProps(lpMapiProp, &tags, 0, &count, &values);
    if (hr < 0)
    {
        free(values);
        return hr;
    }
    if (values == NULL || count < 1 || PROP_TYPE(values[0].ulPropTag) == PT_ERROR)
    {
        free(values);
        return MAPI_E_NOT_FOUND;
    }

    *lppProp = values;
    return S_OK;
}

ULONG MAPIFreeBuffer(void *lpBuffer)
{
    free(lpBuffer);
    return S_OK;
}
