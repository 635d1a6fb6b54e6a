/* Stand-in for the native advert plug-in (libawunityplugin): no adverts are fetched; it keeps
   whether the banner is shown and prints each change. */
#include <stdio.h>

static int started, visible;

int awAdManagerStart(const char *json)
{
	started = 1;
	printf("Adverts: started\n");
	fflush(stdout);
	return 1;
}

void awAdManagerStop(void)
{
	started = 0;
	printf("Adverts: stopped\n");
	fflush(stdout);
}

void awAdManagerSetAdBannerVisible(int show)
{
	visible = started && show;
	printf("Advert banner: %s\n", visible ? "shown" : "hidden");
	fflush(stdout);
}
