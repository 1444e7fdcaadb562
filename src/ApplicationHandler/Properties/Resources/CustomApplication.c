/**
\file [APPL_FILE].c
\brief Implementation of the application [APPL_TITLE]
*/

#include "ecat_def.h"
#include "applInterface.h"

/* the object variables of the dictionaries are defined in this file */
#define _[APPL_NAME]_ 1
#include "[APPL_FILE].h"
/* the header above has undefined PROTO: the module dictionaries define their variables here too */
#define PROTO
[OD_INCLUDES]
#undef PROTO
#undef _[APPL_NAME]_
#define _[APPL_NAME]_ 0

/**
\brief Copies the input object values to the process data
*/
void APPL_InputMapping(UINT16* pData)
{
}

/**
\brief Copies the process data to the output object values
*/
void APPL_OutputMapping(UINT16* pData)
{
}

/**
\brief Called cyclically: the application's own code goes here
*/
void APPL_Application(void)
{
}
