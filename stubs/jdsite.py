#!/usr/bin/env python3
"""Stand-in for the store's site, whose servers can't be reached here.

Run it as the HTTP proxy of the program: `python3 stubs/jdsite.py [port]` (default 8123), then start
the program with http_proxy=http://127.0.0.1:PORT. It answers the requests that JDWeb and
frmArea send to the store's hosts, from jdsite.json beside it (accounts, products, pickup sites,
areas), and keeps sessions (by cookie), carts, stock and numbered orders in memory. A refusal is
the JSON {"error": message}. Change a product's stock while the program runs with
    curl 'http://127.0.0.1:PORT/admin/stock?goods=1002&count=5'
and read the text of the last captcha drawn, for a test that types it in, at /admin/captcha.
"""
import http.server, json, os, random, re, struct, sys, threading, urllib.parse, uuid, zlib

with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), 'jdsite.json'), encoding='utf-8') as f:
    DATA = json.load(f)
ACCOUNTS, GOODS, SITES, AREAS = DATA['accounts'], DATA['goods'], DATA['sites'], DATA['areas']
SESSIONS, STATE, LOCK = {}, {'order': 100000000, 'captcha': ''}, threading.Lock()
FONT = {  # 5x7 digits, a group of five pixels a row
    '0': '01110 10001 10011 10101 11001 10001 01110', '1': '00100 01100 00100 00100 00100 00100 01110',
    '2': '01110 10001 00001 00010 00100 01000 11111', '3': '11110 00001 00001 01110 00001 00001 11110',
    '4': '00010 00110 01010 10010 11111 00010 00010', '5': '11111 10000 11110 00001 00001 10001 01110',
    '6': '00110 01000 10000 11110 10001 10001 01110', '7': '11111 00001 00010 00100 01000 01000 01000',
    '8': '01110 10001 10001 01110 10001 10001 01110', '9': '01110 10001 10001 01111 00001 00010 01100'}


class Refused(Exception):
    pass


def captcha_png(code, scale=4):
    """Draws the digits dark on a speckled light ground, each a little up or down, as a grey PNG."""
    w, h = (len(code) * 7 + 3) * scale, 11 * scale
    px = [bytearray(random.choice((190, 215, 240)) for _ in range(w)) for _ in range(h)]
    for n, digit in enumerate(code):
        x0, y0 = (n * 7 + 2) * scale, random.randint(1, 3) * scale
        for r, row in enumerate(FONT[digit].split()):
            for c in (c for c, bit in enumerate(row) if bit == '1'):
                for y in range(y0 + r * scale, y0 + (r + 1) * scale):
                    px[y][x0 + c * scale:x0 + (c + 1) * scale] = bytes([40]) * scale
    chunk = lambda kind, data: (struct.pack('>I', len(data)) + kind + data
                                + struct.pack('>I', zlib.crc32(kind + data)))
    return (b'\x89PNG\r\n\x1a\n' + chunk(b'IHDR', struct.pack('>IIBBBBB', w, h, 8, 0, 0, 0, 0))
            + chunk(b'IDAT', zlib.compress(b''.join(b'\0' + bytes(row) for row in px)))
            + chunk(b'IEND', b''))


def user(s):
    if 'user' not in s:
        raise Refused('请先登录')
    return ACCOUNTS[s['user']]


def show_auth_code(s, f):
    account = ACCOUNTS.get(f.get('loginName'))
    return {'verifycode': bool(account and account['loginCaptcha'])}


def verify_image(s, f):
    code = ''.join(random.choice('0123456789') for _ in range(4))
    s['captcha_' + f.get('t', 'login')] = STATE['captcha'] = code
    return captcha_png(code), 'image/png'


def login_service(s, f):
    account = ACCOUNTS.get(f.get('loginname'))
    if not account or account['password'] != f.get('nloginpwd'):
        raise Refused('账户名与密码不匹配，请重新输入')
    if account['loginCaptcha'] and f.get('authcode') != s.pop('captcha_login', None):
        raise Refused('验证码不正确或验证码已过期')
    s.update(user=f['loginname'], cart=set())
    return {'success': True}


def cart_clear(s, f):
    user(s)
    s['cart'].clear()
    return {'success': True}


def cart_add(s, f):
    user(s)
    if f.get('pid') not in GOODS:
        return {'success': False}
    s['cart'].add(f['pid'])
    return {'success': True}


def item_page(s, f):
    return ("<html><script>var pageConfig = {product: {skuid: %s, skuidkey:'%s'}};</script></html>"
            % (f['id'], GOODS[f['id']]['skuidkey']), 'text/html; charset=utf-8')


def stock(s, f):
    for goods in GOODS.values():
        if goods['skuidkey'] == f.get('skuidkey'):
            return {'hasStock': goods['stock'] > 0}
    raise Refused('商品不存在')


def submit_order(s, f):
    account = user(s)
    if account['orderCaptcha'] and f.get('checkcode') != s.get('captcha_order'):
        raise Refused('验证码不正确，请重新输入')
    if not account['address']:
        raise Refused('请先填写收货人信息')
    if not s['cart']:
        raise Refused('购物车中没有商品')
    if any(GOODS[pid]['stock'] < 1 for pid in s['cart']):
        raise Refused('商品无货')
    for pid in s['cart']:
        GOODS[pid]['stock'] -= 1
    s['cart'].clear()
    s.pop('captcha_order', None)
    STATE['order'] += 1
    return {'orderId': str(STATE['order'])}


def pick_sites(s, f):
    user(s)
    ids = set.intersection(*(set(GOODS[pid]['sites']) for pid in s['cart'])) if s['cart'] else set()
    return {'sites': [{'id': i, 'name': SITES[i]['name']} for i in sorted(ids)]}


def pick_dates(s, f):
    user(s)
    return {'dates': SITES[f.get('siteId')]['times']}


def areas(parent):
    """The children of the area named by the form field parent (the provinces for None), as options."""
    return lambda s, f: (''.join('<option value="%s">%s</option>' % item for item in
                                 AREAS.get(f.get(parent) if parent else 'provinces', {}).items()),
                         'text/html; charset=utf-8')


def admin_stock(s, f):
    GOODS[f['goods']]['stock'] = int(f['count'])
    return {'success': True}


ROUTES = {
    '/uc/showAuthCode': show_auth_code, '/verify/image': verify_image, '/uc/loginService': login_service,
    '/cart/clear': cart_clear, '/cart/add': cart_add, '/stock': stock,
    '/dynamic/consignee/hasConsignee.action': lambda s, f: {'hasAddress': user(s)['address']},
    '/shopping/order/needCheckcode.action': lambda s, f: {'needCheckcode': user(s)['orderCaptcha']},
    '/shopping/order/submitOrder.action': submit_order,
    '/dynamic/pickup/getPickSites.action': pick_sites, '/dynamic/pickup/getPickDates.action': pick_dates,
    '/dynamic/consignee/getProvinces.action': areas(None),
    '/dynamic/consignee/getCitys.action': areas('consigneeParam.provinceId'),
    '/dynamic/consignee/getCountys.action': areas('consigneeParam.cityId'),
    '/dynamic/consignee/getTowns.action': areas('consigneeParam.countyId'),
    '/admin/stock': admin_stock, '/admin/captcha': lambda s, f: (STATE['captcha'], 'text/plain')}


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        # As a proxy the request line holds the whole URL; the path alone picks the answer.
        url = urllib.parse.urlsplit(self.path)
        form = dict(urllib.parse.parse_qsl(url.query))
        if self.command == 'POST':
            length = int(self.headers.get('Content-Length', 0))
            form.update(urllib.parse.parse_qsl(self.rfile.read(length).decode()))
        cookie = re.search(r'sid=(\w+)', self.headers.get('Cookie', ''))
        sid = cookie.group(1) if cookie and cookie.group(1) in SESSIONS else uuid.uuid4().hex
        item = re.fullmatch(r'/(\w+)\.html', url.path)
        if item:
            form['id'] = item.group(1)
        try:
            with LOCK:
                out = (item_page if item else ROUTES[url.path])(SESSIONS.setdefault(sid, {}), form)
        except Refused as e:
            out = {'error': str(e)}
        except (KeyError, ValueError):
            return self.send_error(404)
        body, kind = (json.dumps(out, ensure_ascii=False), 'application/json') if isinstance(out, dict) else out
        body = body.encode() if isinstance(body, str) else body
        self.send_response(200)
        self.send_header('Content-Type', kind + ('; charset=utf-8' if kind == 'application/json' else ''))
        self.send_header('Content-Length', str(len(body)))
        self.send_header('Set-Cookie', 'sid=%s; Domain=.jd.com; Path=/' % sid)
        self.end_headers()
        self.wfile.write(body)

    do_POST = do_GET


if __name__ == '__main__':
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8123
    http.server.ThreadingHTTPServer(('127.0.0.1', port), Handler).serve_forever()
