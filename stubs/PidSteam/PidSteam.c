/* Stand-in for the native Steam plug-in (PidSteam) that src/Steam.cs imports; it keeps its data in the folder named by PIDSTEAM_DIR,
   each user's stats, achievements and remote files in a folder named by the user's ID. */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <errno.h>
#include <sys/stat.h>

/* Steam.cs marshals bool as a 4-byte Win32 BOOL. */
typedef int32_t BOOL;

/* The first user's ID; each user after it has the next. */
#define USER_ID 76561197960265729ULL
#define DETAILS_SIZE 256
#define MAX_STATS 128
#define MAX_ACHIEVEMENTS 128
#define DEBUG_LINES 32

/* The orders of Steam.StatsStates, Steam.LeaderboardStates, Steam.LeaderboardUploadMethod and Steam.LeaderboardRequest. */
enum { STATS_OFFLINE, STATS_READY, STATS_RECEIVING, STATS_STORING, STATS_ERROR };
enum { LB_NONE, LB_READY, LB_PROCESSING, LB_ERROR };
enum { METHOD_NONE, METHOD_KEEPBESTSCORE, METHOD_FORCEUPDATE };
enum { REQ_GLOBAL, REQ_GLOBALAROUNDUSER, REQ_FRIENDS, REQ_USERS };

enum { OP_NONE, OP_FIND, OP_UPLOAD, OP_DOWNLOAD };

/* Steam.LeaderboardDetails: 256 bytes inline. */
typedef struct
{
	uint8_t data[DETAILS_SIZE];
} LeaderboardDetails;

/* Steam.LeaderboardEntry in its sequential layout. */
typedef struct
{
	uint64_t UserId;
	int32_t Rank;
	int32_t Score;
	int32_t Details;
	uint64_t HandleUserCreatedContent;
} LeaderboardEntry;

/* One record of a leaderboard file; the file holds them best first, so the rank is the position plus one. */
typedef struct
{
	uint64_t user;
	int32_t score;
	uint8_t details[DETAILS_SIZE];
} Score;

typedef struct
{
	char name[128];
	char type;
	int32_t i;
	float f;
} Stat;

typedef struct
{
	char name[128];
	int unlocked;
} Achievement;

static char _dir[1024];
static char _userName[256];
static uint64_t _userId;
static char _userDir[1080];
static int _ready;
static int _statsState;

static Stat _stats[MAX_STATS];
static int _statCount;
static Achievement _achievements[MAX_ACHIEVEMENTS];
static int _achievementCount;

static int _leaderboardState;
static int _op;
static char _opName[256];
static int32_t _opScore;
static int _opMethod;
static LeaderboardDetails _opDetails;
static int _opRequest;
static int _opStart;
static int _opEnd;

static char _board[256];
static Score *_scores;
static int _scoreCount;
static Score *_downloaded;
static int *_downloadedRanks;
static int _downloadedCount;
static int _uploadDone;
static int _uploadChanged;
static int _uploadNewRank;
static int _uploadPrevRank;

static char _debugLines[DEBUG_LINES][256];
static int _debugHead;
static int _debugCount;
static char _debugOut[256];

static void DebugLine(const char *format, ...)
{
	va_list args;
	if (_debugCount == DEBUG_LINES)
		return;
	va_start(args, format);
	vsnprintf(_debugLines[(_debugHead + _debugCount) % DEBUG_LINES], sizeof(_debugLines[0]), format, args);
	va_end(args);
	++_debugCount;
}

static int MakeDir(const char *path)
{
	char buffer[1024];
	char *p;
	snprintf(buffer, sizeof(buffer), "%s", path);
	for (p = buffer + 1; *p; ++p)
	{
		if (*p == '/')
		{
			*p = 0;
			if (mkdir(buffer, 0777) != 0 && errno != EEXIST)
				return 0;
			*p = '/';
		}
	}
	return mkdir(buffer, 0777) == 0 || errno == EEXIST;
}

static void FolderPath(char *path, size_t size, const char *folder, const char *name)
{
	snprintf(path, size, "%s/%s/%s", _userDir, folder, name);
}

static void CopyString(char *to, size_t size, const char *from)
{
	snprintf(to, size, "%s", from);
}

/* ---- users: users.txt, a name a line; the user on line n (from 0) has the ID USER_ID + n */

static FILE *OpenUsers(const char *mode)
{
	char path[1100];
	snprintf(path, sizeof(path), "%s/users.txt", _dir);
	return fopen(path, mode);
}

/* The ID of the user named name; a name not listed yet is added with the next ID. 0 if the file fails. */
static uint64_t FindUser(const char *name)
{
	char line[256];
	uint64_t id = USER_ID;
	FILE *f = OpenUsers("a+");
	if (f == NULL)
		return 0;
	while (fgets(line, sizeof(line), f) != NULL)
	{
		line[strcspn(line, "\r\n")] = 0;
		if (strcmp(line, name) == 0)
			break;
		++id;
	}
	if (feof(f))
		fprintf(f, "%s\n", name);
	return fclose(f) == 0 ? id : 0;
}

/* ---- stats and achievements, in the user's folder: stats.txt ("i NAME VALUE" / "f NAME VALUE") and achievements.txt (NAME, 0/1, tab separated) */

static Stat *FindStat(const char *name)
{
	int i;
	for (i = 0; i < _statCount; ++i)
	{
		if (strcmp(_stats[i].name, name) == 0)
			return &_stats[i];
	}
	return NULL;
}

static Stat *AddStat(const char *name)
{
	Stat *s = FindStat(name);
	if (s == NULL && _statCount < MAX_STATS)
	{
		s = &_stats[_statCount++];
		memset(s, 0, sizeof(*s));
		CopyString(s->name, sizeof(s->name), name);
	}
	return s;
}

static Achievement *FindAchievement(const char *name)
{
	int i;
	for (i = 0; i < _achievementCount; ++i)
	{
		if (strcmp(_achievements[i].name, name) == 0)
			return &_achievements[i];
	}
	return NULL;
}

/* Cuts line at the next tab and returns what follows it, or the end of the line. */
static char *NextField(char *line)
{
	char *tab = strchr(line, '\t');
	if (tab == NULL)
		return line + strlen(line);
	*tab = 0;
	return tab + 1;
}

static int LoadStats(void)
{
	char path[1100];
	char line[1024];
	FILE *f;

	_statCount = 0;
	_achievementCount = 0;

	snprintf(path, sizeof(path), "%s/stats.txt", _userDir);
	f = fopen(path, "r");
	if (f != NULL)
	{
		while (fgets(line, sizeof(line), f) != NULL)
		{
			char type;
			char name[128];
			char value[64];
			Stat *s;
			if (sscanf(line, " %c %127s %63s", &type, name, value) != 3 || (s = AddStat(name)) == NULL)
				continue;
			s->type = type;
			if (type == 'f')
				s->f = strtof(value, NULL);
			else
				s->i = (int32_t)strtol(value, NULL, 10);
		}
		fclose(f);
	}
	else if (errno != ENOENT)
		return 0;

	snprintf(path, sizeof(path), "%s/achievements.txt", _userDir);
	f = fopen(path, "r");
	if (f != NULL)
	{
		while (fgets(line, sizeof(line), f) != NULL && _achievementCount < MAX_ACHIEVEMENTS)
		{
			Achievement *a = &_achievements[_achievementCount];
			char *unlocked;
			line[strcspn(line, "\r\n")] = 0;
			if (line[0] == 0)
				continue;
			unlocked = NextField(line);
			NextField(unlocked);
			CopyString(a->name, sizeof(a->name), line);
			a->unlocked = atoi(unlocked) != 0;
			++_achievementCount;
		}
		fclose(f);
	}
	else if (errno != ENOENT)
		return 0;

	return 1;
}

static int StoreAll(void)
{
	char path[1100];
	FILE *f;
	int i, ok;

	snprintf(path, sizeof(path), "%s/stats.txt", _userDir);
	f = fopen(path, "w");
	if (f == NULL)
		return 0;
	for (i = 0; i < _statCount; ++i)
	{
		if (_stats[i].type == 'f')
			fprintf(f, "f %s %.9g\n", _stats[i].name, _stats[i].f);
		else
			fprintf(f, "i %s %d\n", _stats[i].name, _stats[i].i);
	}
	ok = fclose(f) == 0;

	snprintf(path, sizeof(path), "%s/achievements.txt", _userDir);
	f = fopen(path, "w");
	if (f == NULL)
		return 0;
	for (i = 0; i < _achievementCount; ++i)
		fprintf(f, "%s\t%d\n", _achievements[i].name, _achievements[i].unlocked);
	ok = (fclose(f) == 0) && ok;

	DebugLine(ok ? "Stats stored." : "Storing stats failed.");
	return ok;
}

/* ---- leaderboards: leaderboards/<name>.dat, Score records best (lowest) first */

static int LoadBoard(void)
{
	char path[1400];
	FILE *f;
	long size;
	int count;

	free(_scores);
	_scores = NULL;
	_scoreCount = 0;

	snprintf(path, sizeof(path), "%s/leaderboards/%s.dat", _dir, _board);
	f = fopen(path, "rb");
	if (f == NULL)
	{
		/* A board without a file is empty. One spare record makes room for an upload. */
		_scores = malloc(sizeof(Score));
		return errno == ENOENT;
	}
	fseek(f, 0, SEEK_END);
	size = ftell(f);
	fseek(f, 0, SEEK_SET);
	count = (int)(size / (long)sizeof(Score));
	_scores = malloc(sizeof(Score) * (count + 1));
	_scoreCount = (int)fread(_scores, sizeof(Score), count, f);
	fclose(f);
	return _scoreCount == count;
}

static int SaveBoard(void)
{
	char path[1400];
	FILE *f;
	int ok;

	snprintf(path, sizeof(path), "%s/leaderboards/%s.dat", _dir, _board);
	f = fopen(path, "wb");
	if (f == NULL)
		return 0;
	ok = (int)fwrite(_scores, sizeof(Score), _scoreCount, f) == _scoreCount;
	return (fclose(f) == 0) && ok;
}

static int UserIndex(void)
{
	int i;
	for (i = 0; i < _scoreCount; ++i)
	{
		if (_scores[i].user == _userId)
			return i;
	}
	return -1;
}

static int DoFind(void)
{
	CopyString(_board, sizeof(_board), _opName);
	_downloadedCount = 0;
	_uploadDone = 0;
	if (!LoadBoard())
		return 0;
	DebugLine("Leaderboard %s found, %d entries.", _board, _scoreCount);
	/* A board found for the first time is created empty. */
	return _scoreCount > 0 || SaveBoard();
}

static int DoUpload(void)
{
	int old, pos;
	Score score;

	if (!LoadBoard())
		return 0;
	old = UserIndex();
	_uploadPrevRank = old + 1;
	_uploadChanged = old < 0 || _opMethod == METHOD_FORCEUPDATE || _opScore < _scores[old].score;
	if (_uploadChanged)
	{
		if (old >= 0)
		{
			memmove(&_scores[old], &_scores[old + 1], sizeof(Score) * (_scoreCount - old - 1));
			--_scoreCount;
		}
		/* Equal scores keep the earlier upload ahead. */
		for (pos = 0; pos < _scoreCount && _scores[pos].score <= _opScore; ++pos)
			;
		memset(&score, 0, sizeof(score));
		score.user = _userId;
		score.score = _opScore;
		memcpy(score.details, _opDetails.data, DETAILS_SIZE);
		memmove(&_scores[pos + 1], &_scores[pos], sizeof(Score) * (_scoreCount - pos));
		_scores[pos] = score;
		++_scoreCount;
		if (!SaveBoard())
			return 0;
	}
	_uploadNewRank = UserIndex() + 1;
	_uploadDone = 1;
	DebugLine("Score %d uploaded to %s: changed %d, rank %d (was %d).", _opScore, _board, _uploadChanged, _uploadNewRank, _uploadPrevRank);
	return 1;
}

static int DoDownload(void)
{
	int first = 0, last = -1, i, user;

	if (!LoadBoard())
		return 0;
	free(_downloaded);
	free(_downloadedRanks);
	_downloaded = malloc(sizeof(Score) * (_scoreCount + 1));
	_downloadedRanks = malloc(sizeof(int) * (_scoreCount + 1));
	_downloadedCount = 0;

	/* Ranges are inclusive ranks; around the user they are relative to the user's rank. */
	user = UserIndex();
	if (_opRequest == REQ_GLOBAL)
	{
		first = _opStart - 1;
		last = _opEnd - 1;
	}
	else if (_opRequest == REQ_GLOBALAROUNDUSER && user >= 0)
	{
		first = user + _opStart;
		last = user + _opEnd;
	}
	if (first < 0)
		first = 0;
	if (last > _scoreCount - 1)
		last = _scoreCount - 1;

	for (i = 0; i < _scoreCount; ++i)
	{
		/* Friends and users: the user alone, who has no friends here. */
		int wanted = (_opRequest == REQ_FRIENDS || _opRequest == REQ_USERS) ? _scores[i].user == _userId : (i >= first && i <= last);
		if (wanted)
		{
			_downloaded[_downloadedCount] = _scores[i];
			_downloadedRanks[_downloadedCount] = i + 1;
			++_downloadedCount;
		}
	}
	DebugLine("Downloaded %d entries from %s.", _downloadedCount, _board);
	return 1;
}

static void StartOp(int op)
{
	_op = op;
	_leaderboardState = LB_PROCESSING;
}

/* ---- entry points */

char *GetNextDebugOutput(void)
{
	_debugOut[0] = 0;
	if (_debugCount > 0)
	{
		CopyString(_debugOut, sizeof(_debugOut), _debugLines[_debugHead]);
		_debugHead = (_debugHead + 1) % DEBUG_LINES;
		--_debugCount;
	}
	return _debugOut;
}

uint64_t SteamUserIDStatic(void)
{
	return _userId;
}

uint64_t SteamUserID(void)
{
	return _userId;
}

/* Any user of users.txt; an unknown ID has no name. */
char *GetSteamName(uint64_t steamUserId)
{
	char line[256];
	uint64_t id = USER_ID;
	FILE *f = OpenUsers("r");
	while (f != NULL && fgets(line, sizeof(line), f) != NULL)
	{
		if (id++ == steamUserId)
		{
			fclose(f);
			line[strcspn(line, "\r\n")] = 0;
			return strdup(line);
		}
	}
	if (f != NULL)
		fclose(f);
	return strdup("");
}

BOOL Init(void)
{
	const char *dir = getenv("PIDSTEAM_DIR");
	const char *user = getenv("PIDSTEAM_USER");
	char path[1100];

	if (dir == NULL || dir[0] == 0)
		return 0;
	CopyString(_dir, sizeof(_dir), dir);
	CopyString(_userName, sizeof(_userName), (user != NULL && user[0] != 0) ? user : "Player");
	if (!MakeDir(_dir) || (_userId = FindUser(_userName)) == 0)
		return 0;
	snprintf(_userDir, sizeof(_userDir), "%s/%llu", _dir, (unsigned long long)_userId);
	snprintf(path, sizeof(path), "%s/remote", _userDir);
	if (!MakeDir(path))
		return 0;
	snprintf(path, sizeof(path), "%s/leaderboards", _dir);
	if (!MakeDir(path))
		return 0;

	_ready = 1;
	/* Stats arrive on the next Update, as Steam's stats request does. */
	_statsState = STATS_RECEIVING;
	_statCount = 0;
	_achievementCount = 0;
	_leaderboardState = LB_NONE;
	_op = OP_NONE;
	_board[0] = 0;
	_downloadedCount = 0;
	_uploadDone = 0;
	DebugLine("Init: user %s, folder %s.", _userName, _dir);
	return 1;
}

void Update(void)
{
	int ok = 0;

	if (!_ready)
		return;
	if (_statsState == STATS_RECEIVING)
	{
		_statsState = LoadStats() ? STATS_READY : STATS_ERROR;
		DebugLine("Stats received: %d stats, %d achievements.", _statCount, _achievementCount);
	}
	if (_leaderboardState == LB_PROCESSING)
	{
		switch (_op)
		{
		case OP_FIND: ok = DoFind(); break;
		case OP_UPLOAD: ok = DoUpload(); break;
		case OP_DOWNLOAD: ok = DoDownload(); break;
		}
		_op = OP_NONE;
		_leaderboardState = ok ? LB_READY : LB_ERROR;
	}
}

void Term(void)
{
	_ready = 0;
	_statsState = STATS_OFFLINE;
	_leaderboardState = LB_NONE;
	_op = OP_NONE;
	free(_scores);
	free(_downloaded);
	free(_downloadedRanks);
	_scores = NULL;
	_downloaded = NULL;
	_downloadedRanks = NULL;
	_scoreCount = 0;
	_downloadedCount = 0;
}

BOOL Ready(void)
{
	return _ready;
}

BOOL StatsReady(void)
{
	return _statsState == STATS_READY;
}

int32_t StatsState(void)
{
	return _statsState;
}

BOOL StatsStore(void)
{
	if (_statsState != STATS_READY)
		return 0;
	return StoreAll();
}

/* A stat never set reads as 0, as a stat the game defines does on Steam; one of the other type does not read. */
BOOL StatsGetInt(const char *statName, int32_t *data)
{
	Stat *s = FindStat(statName);
	if (_statsState != STATS_READY || (s != NULL && s->type != 'i'))
		return 0;
	*data = s != NULL ? s->i : 0;
	return 1;
}

BOOL StatsSetInt(const char *statName, int32_t data)
{
	Stat *s;
	if (_statsState != STATS_READY || (s = AddStat(statName)) == NULL)
		return 0;
	s->type = 'i';
	s->i = data;
	return 1;
}

BOOL StatsGetFloat(const char *statName, float *data)
{
	Stat *s = FindStat(statName);
	if (_statsState != STATS_READY || (s != NULL && s->type != 'f'))
		return 0;
	*data = s != NULL ? s->f : 0.0f;
	return 1;
}

BOOL StatsSetFloat(const char *statName, float data)
{
	Stat *s;
	if (_statsState != STATS_READY || (s = AddStat(statName)) == NULL)
		return 0;
	s->type = 'f';
	s->f = data;
	return 1;
}

/* Unlocking stores at once: the caller never calls StatsStore after it. */
BOOL AchievementUnlock(const char *achievementName)
{
	Achievement *a;
	if (_statsState != STATS_READY)
		return 0;
	a = FindAchievement(achievementName);
	if (a == NULL)
	{
		if (_achievementCount == MAX_ACHIEVEMENTS)
			return 0;
		a = &_achievements[_achievementCount++];
		memset(a, 0, sizeof(*a));
		CopyString(a->name, sizeof(a->name), achievementName);
	}
	a->unlocked = 1;
	DebugLine("Achievement %s unlocked.", achievementName);
	return StoreAll();
}

BOOL AchievementUnlocked(const char *achievementName)
{
	Achievement *a = FindAchievement(achievementName);
	return _statsState == STATS_READY && a != NULL && a->unlocked;
}

int32_t LeaderboardState(void)
{
	return _leaderboardState;
}

BOOL LeaderboardFind(const char *statName)
{
	if (!_ready)
		return 0;
	CopyString(_opName, sizeof(_opName), statName);
	StartOp(OP_FIND);
	return 1;
}

BOOL LeaderboardUploadScore(int32_t score, int32_t method, LeaderboardDetails *details)
{
	if (!_ready || _board[0] == 0)
		return 0;
	_opScore = score;
	_opMethod = method;
	_opDetails = *details;
	_uploadDone = 0;
	StartOp(OP_UPLOAD);
	return 1;
}

BOOL UploadScoreResult(BOOL *scoreChanged, int32_t *newRank, int32_t *prevRank)
{
	if (!_uploadDone)
		return 0;
	*scoreChanged = _uploadChanged;
	*newRank = _uploadNewRank;
	*prevRank = _uploadPrevRank;
	return 1;
}

BOOL LeaderboardDownloadScores(int32_t req, int32_t rangeStart, int32_t rangeEnd)
{
	if (!_ready || _board[0] == 0)
		return 0;
	_opRequest = req;
	_opStart = rangeStart;
	_opEnd = rangeEnd;
	_downloadedCount = 0;
	StartOp(OP_DOWNLOAD);
	return 1;
}

BOOL LeaderboardGetEntry(int32_t index, LeaderboardEntry *entry, LeaderboardDetails *details)
{
	if (index < 0 || index >= _downloadedCount)
		return 0;
	entry->UserId = _downloaded[index].user;
	entry->Rank = _downloadedRanks[index];
	entry->Score = _downloaded[index].score;
	entry->Details = DETAILS_SIZE / 4;
	entry->HandleUserCreatedContent = UINT64_MAX;
	memcpy(details->data, _downloaded[index].details, DETAILS_SIZE);
	return 1;
}

int32_t LeaderboardTotalEntryCount(void)
{
	return _scoreCount;
}

/* ---- remote files: plain files in remote/ */

int32_t SteamGetFileSize(const char *filePath)
{
	char path[1400];
	struct stat st;
	FolderPath(path, sizeof(path), "remote", filePath);
	return stat(path, &st) == 0 ? (int32_t)st.st_size : 0;
}

BOOL SteamFileExists(const char *filePath)
{
	char path[1400];
	struct stat st;
	FolderPath(path, sizeof(path), "remote", filePath);
	return stat(path, &st) == 0;
}

BOOL SteamWrite(const char *filePath, const void *data, int32_t size)
{
	char path[1400];
	FILE *f;
	int ok;
	FolderPath(path, sizeof(path), "remote", filePath);
	f = fopen(path, "wb");
	if (f == NULL)
		return 0;
	ok = (int32_t)fwrite(data, 1, size, f) == size;
	return (fclose(f) == 0) && ok;
}

int32_t SteamRead(const char *filePath, void *data, int32_t size)
{
	char path[1400];
	FILE *f;
	int32_t read;
	FolderPath(path, sizeof(path), "remote", filePath);
	f = fopen(path, "rb");
	if (f == NULL)
		return 0;
	read = (int32_t)fread(data, 1, size, f);
	fclose(f);
	return read;
}

BOOL SteamDelete(const char *filePath)
{
	char path[1400];
	FolderPath(path, sizeof(path), "remote", filePath);
	return remove(path) == 0;
}
