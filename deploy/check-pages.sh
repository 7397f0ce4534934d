#!/usr/bin/env bash
# Walks the running site (deploy/start.sh): logs in with the seeded login, opens every link of the rendered app menu,
# each list's lists/getData JSON and the pages given as arguments; prints "URL -> status final URL [notice]" per page,
# "ERR" where the page is the error page (Views/Shared/Error.cshtml), a server error or a notice carrying a database or
# program error. Exits 1 when a page failed. Usage: bash deploy/check-pages.sh [/extra/url ...] (ID=record id of details pages)
BASE=${BASE:-http://127.0.0.1:${WEB_PORT:-8080}}
JAR=$(mktemp); OUT=$(mktemp); trap 'rm -f "$JAR" "$OUT"' EXIT
get() { curl -s -L -b "$JAR" -c "$JAR" -o "$OUT" -w '%{http_code} %{url_effective}' "$@"; }
tok=$(curl -s -b "$JAR" -c "$JAR" "$BASE/account/Login" | sed -n 's/.*name="__RequestVerificationToken" type="hidden" value="\([^"]*\)".*/\1/p')
echo "login: $(get --data-urlencode "__RequestVerificationToken=$tok" --data-urlencode "Email=${EMAIL:-admin@elvodex.local}" \
  --data-urlencode "Password=${PASSWORD:-Elvodex#2026}" --data-urlencode TargetUrl= "$BASE/account/Login")"
urls=$(get "$BASE/apphome" > /dev/null; sed -n '/<ul/,$p' "$OUT" | grep -o 'href="/[^"#]*"' | sed 's/href="//;s/"$//' | grep -v '^/\(Content\|Scripts\)/' | sort -u)
fails=0
for u in $urls "$@"; do
  case "$u" in */Details|*/Detail) u="$u/${ID:-1}";; esac  # a details page opens one record
  r=$(get "$BASE$u"); code=${r%% *}
  if [ "$code" != 200 ] || grep -q 'An error occurred while processing your request\|Server Error in' "$OUT" \
     || grep -Eq 'class="message">(Critical error|Invalid column|Incorrect syntax|Object reference|Cannot implicitly|Error getting value|'[A-Za-z.]+' does not contain|[A-Za-z]+<)' "$OUT"; then
    fails=$((fails+1)); echo "ERR $u -> $r  $(grep -o 'class="\(error-\)\?message">[^<]*' "$OUT" | sed 's/.*>//' | head -1)"
  else echo "$u -> $r  $(case "$r" in *otification*) sed -n 's/.*class="message">\([^<]*\).*/\1/p' "$OUT" | head -1;; esac)"; fi
  t=$(echo "${r#* }" | sed -n 's#.*/lists/fl\(/\|?[a-zA-Z]*=\)\([A-Za-z0-9]*\).*#\2#p')
  [ -n "$t" ] || continue
  for c in Id DocNo Name; do  # the list's data as its page posts it (JSON), sorted by the first column the type has
    r=$(get -H 'Content-Type: application/json' "$BASE/lists/getData" -d '{"Type":"'"$t"'","LayoutType":"Default","Columns":[{"DisplayOrder":1,"PropertyName":"'$c'"}],"Sorts":{"Fields":[{"PropertyName":"'$c'","Direction":"Asc"}]},"Filters":{"FilterLogic":""},"Pagings":{"RecordsPerPage":10,"PageNumber":1}}')
    grep -q '"Title":"Error"' "$OUT" || break
  done
  if grep -q '"Title":"Error"' "$OUT"; then fails=$((fails+1)); echo "ERR   getData $t: $(head -c 150 "$OUT")"; else echo "  getData $t: $(head -c 60 "$OUT")"; fi
done
echo "$fails page(s) failed"; [ "$fails" = 0 ]
