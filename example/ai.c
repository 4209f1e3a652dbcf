/* Example team AI, loaded by CSR.AILoader: one C export per call the robot makes (cdecl, int
 * arrays as int*, strings returned as const char*). Each tick the robot passes its sensor readings
 * (SetSensorData) and asks for its commands (GetActuatorCommand).
 *
 * It drives forward at speed 3 while the front ultrasonic reads more than 30 cm and turns on the
 * spot otherwise. While the left colour sensor sees the object box's orange (FieldDesigner's
 * BALL_100 colour 1.2, 0.6, 0: R 255, G 153, B 0) it stops with LED 1 (pick-up); while the right
 * one sees the special zone's blue (ROAD_SPECIAL_BLUE 0.3, 0.6, 0.9: R 76, G 153, B 229) it stops
 * with LED 2 (unload). */
#include <stdio.h>
#include <string.h>

/* Array layout of example/robot.xml: only the components present in the design, in
 * COMPONENT_ENUM order. Sensors ULTRA_SONIC_SENSOR..CLOCK_SENSOR: */
enum
{
    S_US_FRONT, S_US_BACK, S_US_LEFT, S_US_RIGHT,   /* centimetres */
    S_CS1_R, S_CS1_G, S_CS1_B,                      /* left colour sensor, 0..255 */
    S_CS2_R, S_CS2_G, S_CS2_B,                      /* right colour sensor */
    S_COMPASS,                                      /* degrees 0..359 */
    S_POS_X, S_POS_Y,                               /* field position, 0..999 */
    S_CLOCK,
    SENSOR_COUNT
};
/* Actuators LEFT_WHEEL..LA_ROT: */
enum { A_LEFT, A_RIGHT, A_LED, ACTUATOR_COUNT };

#define IMG_PIXELS (320 * 240)
#define IMG_RESULTS 128

static int sensors[SENSOR_COUNT];
static int img_results[IMG_RESULTS];
static int game_id;
static int super_x, super_y, super_num;
static int obj_x, obj_y, obj_state, obj_duration;
static int oppo_sms, oppo_x, oppo_y;
static char debug[384];

static int is_object_colour(int r, int g, int b)
{
    return r > 200 && g > 100 && g < 200 && b < 60;
}

static int is_zone_colour(int r, int g, int b)
{
    return r < 120 && g > 100 && g < 200 && b > 180;
}

const char *TeamName(void)
{
    return "Team AI";
}

void SetGameID(int id) { game_id = id; }
int GetGameID(void) { return game_id; }

void SetSensorData(const int *data)
{
    memcpy(sensors, data, sizeof sensors);
}

void GetActuatorCommand(int *cmd)
{
    int left = 3, right = 3, led = 0;
    if (sensors[S_US_FRONT] <= 30)
    {
        left = -2;
        right = 2;
    }
    if (is_object_colour(sensors[S_CS1_R], sensors[S_CS1_G], sensors[S_CS1_B]))
    {
        left = right = 0;
        led = 1;
    }
    else if (is_zone_colour(sensors[S_CS2_R], sensors[S_CS2_G], sensors[S_CS2_B]))
    {
        left = right = 0;
        led = 2;
    }
    cmd[A_LEFT] = left;
    cmd[A_RIGHT] = right;
    cmd[A_LED] = led;
}

const char *GetDebugInfo(void)
{
    snprintf(debug, sizeof debug,
             "US %d %d %d %d CS1 %d %d %d CS2 %d %d %d compass %d pos %d %d clock %d objpix %d"
             " game %d obj %d %d %d %d oppo %d %d %d",
             sensors[S_US_FRONT], sensors[S_US_BACK], sensors[S_US_LEFT], sensors[S_US_RIGHT],
             sensors[S_CS1_R], sensors[S_CS1_G], sensors[S_CS1_B],
             sensors[S_CS2_R], sensors[S_CS2_G], sensors[S_CS2_B],
             sensors[S_COMPASS], sensors[S_POS_X], sensors[S_POS_Y], sensors[S_CLOCK],
             img_results[0], game_id, obj_x, obj_y, obj_state, obj_duration,
             oppo_sms, oppo_x, oppo_y);
    return debug;
}

/* Front camera: pixels 0xRRGGBB; results[0] counts the object-coloured ones. */
void gImageProcess(const int *pixels, int *results)
{
    int count = 0;
    for (int i = 0; i < IMG_PIXELS; i++)
    {
        int p = pixels[i];
        if (is_object_colour((p >> 16) & 0xff, (p >> 8) & 0xff, p & 0xff)) count++;
    }
    memset(results, 0, IMG_RESULTS * sizeof(int));
    results[0] = count;
}

void SetImgProcResults(const int *results)
{
    memcpy(img_results, results, sizeof img_results);
}

/* The super object: kept as told; a set one (num > 0) is where the AI asks to teleport. */
void gSetSuperObj(int x, int y, int num)
{
    super_x = x;
    super_y = y;
    super_num = num;
}

void gGetSuperObj(int *x, int *y, int *num)
{
    *x = super_x;
    *y = super_y;
    *num = super_num;
}

int gGetTeleport(void)
{
    return super_num > 0 ? super_num : 0;
}

/* Object info from the referee: the last state is the message passed to the opponent. */
void gUpdateObjectInfo(int x, int y, int state, int duration)
{
    obj_x = x;
    obj_y = y;
    obj_state = state;
    obj_duration = duration;
}

int gGetMySMS(void)
{
    return obj_state;
}

void gUpdateRobInfo(int sms, int x, int y)
{
    oppo_sms = sms;
    oppo_x = x;
    oppo_y = y;
}
