#!/usr/bin/env bash
# Builds the guest, stamps invites onto copies of it and runs them with mono, one test a job.
cd "$(dirname "$0")/.." && dotnet build -nologo -v q >&2 || exit 1
exe=bin/Debug/net48/PortableGuest.exe out=$(mktemp -d) pass=0 fail=0
check() { if [ "$2" = "$3" ]; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL: $1: got $2, want $3"; fi; }
stamp() { stubs/stamp-invite "$exe" "$1" "$out/g.exe"; }
token=$(printf 'a%.0s' {1..42})
# Check-only mode: exit code and no dialog attempt on stderr.
while read -r want url; do
  stamp "$url"; env -u DISPLAY mono "$out/g.exe" --verify-invite 2>"$out/err"
  check "verify '${url:0:60}'" "$?:$(wc -c <"$out/err")" "$want:0"
done <<TABLE
0 https://arena.example.org/
0 https://q-1.trycloudflare.com/#club=${token}_
1 https://q-1.trycloudflare.com/#club=$token
1 https://q-1.trycloudflare.com/
1 http://arena.example.org/
1 https://127.0.0.1/
1 https://arena.example.org/path
1 https://$(printf 'a%.0s' {1..500}).trycloudflare.com/#club=${token}_
1
TABLE
# Launch mode: the stamped URL is handed to the shell unchanged.
stamp https://arena.example.org/
t=M:System.Diagnostics.ProcessStartInfo:.ctor,M:System.Diagnostics.ProcessStartInfo:set_UseShellExecute,M:System.Diagnostics.Process:Start
env -u DISPLAY mono --trace=$t "$out/g.exe" 2>/dev/null >"$out/trace"
check launch "$(grep -cE 'ENTER: .*(ctor \(string\).*:https://arena.example.org/]|UseShellExecute \(bool\).*, 1|Start \(System.Diagnostics.ProcessStartInfo\).*)\)$' "$out/trace")" 3
# Error dialog: the unstamped EXE shows a message box, OK closes it, exit 1.
xvfb-run -a bash -c 'timeout 90 mono "$0" & p=$!; w=$(timeout 60 xdotool search --sync --name "^OK$" | head -1)
  [ -n "$w" ] || exit 9; xdotool key --window "$w" Return; wait $p' "$exe" 2>/dev/null
check dialog $? 1
rm -rf "$out"
echo "$pass passed, $fail failed"
[ "$fail" = 0 ]
