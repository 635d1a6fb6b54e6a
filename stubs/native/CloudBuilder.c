/* Stand-in for the native CloudBuilder plug-in (the cloud SDK): each function that the game calls
   hands its name and its arguments, as text, to the managed cloud stand-in (stubs/Cloud), which
   registers itself through CloudBuilderStandIn_SetHandler. */
#include <stdio.h>

typedef int (*handler_t)(const char *name, int count, const char **args);
static handler_t handler;

void CloudBuilderStandIn_SetHandler(handler_t h) { handler = h; }

static int forward(const char *name, int count, const char **args)
{
	return handler ? handler(name, count, args) : -1;
}

static const char *num(char *buf, int value)
{
	snprintf(buf, 16, "%d", value);
	return buf;
}

#define CALL0(n) int CloudBuilder_##n(void) { return forward(#n, 0, 0); }
#define CALL1(n) int CloudBuilder_##n(const char *a) { const char *v[] = { a }; return forward(#n, 1, v); }
#define CALL2(n) int CloudBuilder_##n(const char *a, const char *b) { const char *v[] = { a, b }; return forward(#n, 2, v); }
#define CALL3(n) int CloudBuilder_##n(const char *a, const char *b, const char *c) { const char *v[] = { a, b, c }; return forward(#n, 3, v); }
#define CALL4(n) int CloudBuilder_##n(const char *a, const char *b, const char *c, const char *d) { const char *v[] = { a, b, c, d }; return forward(#n, 4, v); }

CALL0(Initialize)
CALL1(Setup)
CALL1(LoginWithFacebook)
CALL1(LoginWithGooglePlus)
CALL0(LoginWithGameCenter)
CALL0(Logout)
CALL1(Batch)
CALL4(NotifyUser)
CALL0(Suspend)
CALL0(Resume)
CALL0(User_LinkAccountWithGooglePlus)
CALL0(User_LinkAccountWithGameCenter)
CALL1(User_SetUserProfile)
CALL1(User_Read)
CALL2(User_Write)
CALL1(User_SetAvatarSource)
CALL0(Tribe_ListFriends)
CALL2(Tribe_ChangeRelationshipStatus)
CALL0(Tribe_ListFacebookFriends)
CALL1(Match_GetMatchData)
CALL3(Match_CreateMatch)
CALL1(Match_FindMatch)

void CloudBuilder_PopCallback(void) { forward("PopCallback", 0, 0); }

int CloudBuilder_Match_ListMatch(int includeAllData)
{
	char n[16];
	const char *v[] = { num(n, includeAllData) };
	return forward("Match_ListMatch", 1, v);
}

int CloudBuilder_Match_InviteFriends(const char *matchID, const char *friends, int autoAccept, const char *apn)
{
	char n[16];
	const char *v[] = { matchID, friends, num(n, autoAccept), apn };
	return forward("Match_InviteFriends", 4, v);
}

int CloudBuilder_Match_JoinMatch(const char *matchID, int accept, const char *apn)
{
	char n[16];
	const char *v[] = { matchID, num(n, accept), apn };
	return forward("Match_JoinMatch", 3, v);
}

int CloudBuilder_Match_MatchMove(int phase, const char *matchID, const char *state, const char *apn)
{
	char n[16];
	const char *v[] = { num(n, phase), matchID, state, apn };
	return forward("Match_MatchMove", 4, v);
}
