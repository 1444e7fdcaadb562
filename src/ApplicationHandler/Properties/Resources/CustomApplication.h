/**
\file [APPL_FILE].h
\brief Interface of the application [APPL_TITLE]
*/

#ifndef _[APPL_NAME]_H_
#define _[APPL_NAME]_H_

#include "ecat_def.h"
#include "ecatappl.h"

#if defined(_[APPL_NAME]_) && (_[APPL_NAME]_ == 1)
    #define PROTO
#else
    #define PROTO extern
#endif

#include "[OD_FILE].h"

PROTO void APPL_InputMapping(UINT16* pData);
PROTO void APPL_OutputMapping(UINT16* pData);
PROTO void APPL_Application(void);

#undef PROTO

#endif //_[APPL_NAME]_H_
